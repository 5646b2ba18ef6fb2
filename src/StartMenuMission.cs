/*
 * Start menu run as a mission. It zooms the sky out, swaps the skybox, then drifts slowly to 160
 * degrees while the first-run window and the intro window show. Once the intro closes it moves on
 * to the next mission.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class StartMenuMission : Mission {

	public MissionWindow firstIntroWindow;
	public bool firstRun=true;
	
	public void EndGame(){
		Application.Quit();
	}
	
	public override IEnumerator Run(){
		InitWorld();
		World.inst.skyCamera.targetFov = 179;
		World.inst.skyCamera.changeSpeed = 50;
		while(World.inst.skyCamera.cam.fieldOfView!=179){
			yield return null;
		}
		World.inst.skyCamera.skybox.material = skybox;
		World.inst.skyCamera.targetFov = 160;
		World.inst.skyCamera.changeSpeed = 0.25f;

		if (firstRun){
			firstIntroWindow.Show(this);
			while (firstIntroWindow.IsActive()){
				yield return null;
			}
			// Cleared so that the first window shows only once per object.
			firstRun = false;
		}
		introWindow.Show(this);
		while (introWindow.IsActive()){
			yield return null;
		}
		world.NextMission();
	}
	
	public override void End(){
		base.End();
		introWindow.Hide();
	}
}
