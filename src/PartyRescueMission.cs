/*
 * Mission with no loss condition. Ships arrive one at a time until three exist, then up to three
 * are active at once. It ends once all 11 ships have come and each is fixed, and the end window
 * offers a retry.
 */
using UnityEngine;
using System.Collections;
using System.Linq;
using System.Collections.Generic;

public class PartyRescueMission : Mission {
	
	public PartyShipCounter shipCounter;
	public MissionWindow endWindow;

	public override IEnumerator Run(){
		InitWorld();
		shipCounter.Show(this);
		yield return StartCoroutine(DoIntro());
		yield return StartCoroutine(ZoomToStarField());
		nextWarp=Time.time+2;
		maxActiveShips=1;
		maxShips = 11;
		inbetweenWarp = 2;
		// Zero danger gives every ship the safe life support amount.
		lifeSupportDanger = 0;
		world.MakeBase();
		StartTime();
		while (World.inst.ships.Count < 3){
			yield return null;
		}
		maxActiveShips=3;
		while (World.inst.ships.Count < 11 || activeShips!=0){
			yield return null;
		}
		StopTime();
		endWindow.Show(this);
		while (endWindow.IsActive()){
			yield return null;
		}
		if (endWindow.result==MissionWindowResult.RetryMission){
			skipIntro=true;
			world.missionNr--;
		}
		world.NextMission();
	}
	
	public override void End(){
		base.End();
		shipCounter.Hide();
		endWindow.Hide();
	}
}
