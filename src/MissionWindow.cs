/*
 * A mission dialog that records which button closed it. A button click stores that button's result
 * and hides the window, so callers can poll IsActive and then read result.
 */
using UnityEngine;

public class MissionWindow : MonoBehaviour {
	protected Mission				mission;
    public MissionWindowResult      result;

	public void 					OnClick(MissionWindowButton button) {
        result                      = button.result;
        gameObject.SetActive(false);
	}

	/// <summary>
	/// A null argument keeps the mission that was set before.
	/// </summary>
	public void 					Show(Mission mission = null) {
		if (mission != null) {
			this.mission			= mission;
		}

		gameObject.SetActive(true);
	}

	public void						Hide() {
		gameObject.SetActive(false);
	}

	public bool						IsActive() {
		return gameObject.activeSelf;
	}
}
