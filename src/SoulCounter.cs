/*
 * Renders, every frame, the souls in need, the souls saved against a goal and the souls lost
 * against a limit, plus current and best mission times, using rich-text colour tags. Nothing
 * updates until a mission is set, either directly or through Show.
 */
using UnityEngine;

public class SoulCounter : MonoBehaviour {
	public UnityEngine.UI.Text	numberText;
	public UnityEngine.UI.Text	timeText;
	public Mission				mission;
	public int					lostSoulsDanger			= 15;
	public int					lostSoulsMax			= 20;
	public int					goalSavedSouls			= 150;

	private void 				Update() {
		if (mission == null)
			return;

		numberText.text			= mission.inNeedSouls + "\n";
		// The saved count turns green once it reaches goalSavedSouls, for example 150 of 150.
		numberText.text			+= "<color=" + (mission.savedSouls >= goalSavedSouls ? "#00ff00" : "#ffffff") + ">" + mission.savedSouls + "</color> / " + goalSavedSouls + "\n";
		// With thresholds of 15 and 20, a lost count of 14 is white, 17 is amber and 20 is red.
		numberText.text			+= "<color=" + (mission.lostSouls >= lostSoulsMax ? "#D00000" : (mission.lostSouls >= lostSoulsDanger ? "#FFB800" : "#ffffff")) + ">" + mission.lostSouls + "</color> / " + lostSoulsMax;

		// Times use minutes with zero-padded seconds, so 61 seconds shows 1:01.
		timeText.text			= Mathf.FloorToInt(mission.currentTime / 60) + ":" + Mathf.FloorToInt(mission.currentTime % 60).ToString("D2");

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
