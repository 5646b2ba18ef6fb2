/*
 * Keeps the game paused while this menu is enabled, and unpaused after it is disabled.
 */
using UnityEngine;

public class MainMenu : MonoBehaviour {

	void OnEnable () {
		if (!World.inst.isPaused){
			World.inst.TogglePause();
		}
	}
	
	void OnDisable () {
		if (World.inst.isPaused){
			World.inst.TogglePause();
		}
	}
}
