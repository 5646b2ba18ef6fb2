/*
 * Displays, every frame, the count of active ships and the count of other ships, plus the current
 * and best mission times. Show binds a mission, and nothing updates until one is set.
 */
using UnityEngine;

public class PartyShipCounter : MonoBehaviour {
	public UnityEngine.UI.Text	numberText;
	public UnityEngine.UI.Text	timeText;
	public Mission				mission;

	private void 				Update() {
		if (mission == null)
			return;

        // The second figure leaves out the active ships and the sanctuary station if there is one.
        // For example, 6 ships, 2 active and a station give 2 and 3. A lone ship shows zeros.
        if (World.inst.ships.Count == 1)
		    numberText.text		= "0\n0";
        else
            numberText.text     = mission.activeShips + "\n" + (World.inst.ships.Count - mission.activeShips - (mission.world.sanctuaryStation != null ? 1 : 0));

		// Minutes with zero-padded seconds, so 125.7 seconds gives 2:05.
		timeText.text			= Mathf.FloorToInt(mission.currentTime / 60) + ":" + Mathf.FloorToInt(mission.currentTime % 60).ToString("D2");

		// A best time of zero means none is recorded. It is shown as a question mark, and the
		// yellow highlight is skipped.
		if (mission.currentTime == mission.bestTime && mission.bestTime != 0) {
			timeText.text		= "<color=#FBFF00>" + timeText.text + "</color>";
		}

		if (mission.bestTime != 0) {
			timeText.text		+= "\n" + Mathf.FloorToInt(mission.bestTime / 60) + ":" + Mathf.FloorToInt(mission.bestTime % 60).ToString("D2");
		} else {
			timeText.text		+= "\n" + "?";
		}
	}

	public void					Show(Mission mission = null) {
		if (mission != null) {
			this.mission		= mission;
		}

		gameObject.SetActive(true);
	}

	public void					Hide() {
		gameObject.SetActive(false);
	}

	public bool					IsActive() {
		return gameObject.activeSelf;
	}	
}
