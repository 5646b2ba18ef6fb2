/*
 * Mission won by saving 150 souls before 15 are lost. A slow start with two active ships and risky
 * life support lasts until four ships exist. After that up to six ships are active, arriving
 * faster and with lower risk.
 */
using UnityEngine;
using System.Collections;
using System.Linq;
using System.Collections.Generic;

public class ShipCollisionMission : Mission {
	
	public SoulCounter shipCounter;
	public MissionWindow endWindow;
	public MissionWindow endBadWindow;

	public int savedSoulsNeeded=150;
	public int lostSoulsMax=15;

	public override IEnumerator Run(){
		InitWorld();
		shipCounter.Show(this);
		yield return StartCoroutine(DoIntro());
		yield return StartCoroutine(ZoomToStarField());
		nextWarp=Time.time+4f;
		maxActiveShips=2;
		maxShips = 2000;
		inbetweenWarp=6;
		lifeSupportDanger=0.75f;
		
		world.MakeBase();
		StartTime();
		while (World.inst.ships.Count < 4){
			yield return null;
		}
		maxActiveShips=6;
		inbetweenWarp=3;
		lifeSupportDanger=0.5f;
		shipCounter.lostSoulsDanger = lostSoulsMax-5;
		shipCounter.lostSoulsMax = lostSoulsMax;
		shipCounter.goalSavedSouls = savedSoulsNeeded;
		while (savedSouls < savedSoulsNeeded && lostSouls<lostSoulsMax){
			yield return null;
		}
		// Both conditions are needed, so reaching 150 saved in the same frame as the 15th loss is
		// a failure.
		bool success =  savedSouls >= savedSoulsNeeded && lostSouls<lostSoulsMax;
		StopTime(success);
		MissionWindow endWindowNow = success?endWindow:endBadWindow;
		endWindowNow.Show(this);
		while (endWindowNow.IsActive()){
			yield return null;
		}
		if (endWindowNow.result==MissionWindowResult.RetryMission){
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
