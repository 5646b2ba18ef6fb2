/*
 * Runs a rescue mission in which ships from two rival generators arrive and their aliens fight.
 * Run plays the intro, then a warm-up capped at 11 ships until six exist, then an open phase that
 * lasts until lost or saved souls reach their limit, and finally shows the end window.
 * Mission.Update calls GenerateShip, which favours the side with fewer ships and records each ship
 * in that side's list.
 */
using UnityEngine;
using System.Collections;
using System.Linq;
using System.Collections.Generic;

public class BattleRescueMission : Mission {
	
	public SoulCounter shipCounter;
	public AgavanShipGenerator agavanShipGenerator;
	public TruaianShipGenerator truaianShipGenerator;
	public MissionWindow endWindow;
	public MissionWindow endBadWindow;

	public List<Ship> agavanShips = new List<Ship>();
	public List<Ship> truaianShips = new List<Ship>();

	public int savedSoulsNeeded=125;
	public int lostSoulsMax=20;

	/// <summary>
	/// Both generators need the mission reference before Update asks them for ships.
	/// </summary>
	public override void InitWorld(){
		base.InitWorld();
		agavanShipGenerator.InitMission(this);
		truaianShipGenerator.InitMission(this);
	}

	public override IEnumerator Run(){
		InitWorld();
		shipCounter.Show(this);
		yield return StartCoroutine(DoIntro());
		yield return StartCoroutine(ZoomToStarField());
		world.MakeBase();
		nextWarp=Time.time+2f;
		maxActiveShips=2;
		maxShips = 11;
		inbetweenWarp=2f;
		lifeSupportDanger=0.1f;
		StartTime();
		while (World.inst.ships.Count < 6){
			yield return null;
		}
		maxActiveShips=5;
		maxShips = 1000;
		// The counter shows danger five souls before the limit, at 15 with the default 20.
		shipCounter.lostSoulsDanger = lostSoulsMax-5;
		shipCounter.lostSoulsMax = lostSoulsMax;
		shipCounter.goalSavedSouls = savedSoulsNeeded;
		while (lostSouls < lostSoulsMax && savedSouls < savedSoulsNeeded){
			yield return null;
		}
		// Only saved souls are tested, so reaching the lost limit in the same frame still counts
		// as success.
		bool success =  savedSouls >= savedSoulsNeeded;
		StopTime(success);
		MissionWindow endWindowNow = success?endWindow:endBadWindow;
		endWindowNow.Show(this);
		while (endWindowNow.IsActive()){
			yield return null;
		}
		// Stepping the number back makes NextMission reload this mission, without the intro.
		if (endWindowNow.result==MissionWindowResult.RetryMission){
			skipIntro=true;
			world.missionNr--;
		}
		world.NextMission();
	}
	
	public override void End(){
		base.End();
		shipCounter.Hide();
		introWindow.Hide();
		endWindow.Hide();
		currentTime=0;
	}
	
	public override Ship GenerateShip(){
		Ship newShip = null;
		if (world.ships.Count() < maxShips){
			// A nonzero i picks the smaller side: with 3 Truaian and 1 Agavan ships, i is 0, 1 or
			// 2, so Agavan comes with chance 2/3. On a tie i is always 0, and Agavan is picked.
			int i = Random.Range(0,1+Mathf.Abs(truaianShips.Count-agavanShips.Count));
			if (i==0){
				if (truaianShips.Count > agavanShips.Count){
					newShip = truaianShipGenerator.GenerateShip();
				}else{
					newShip = agavanShipGenerator.GenerateShip();
				}
			}else{
				if (truaianShips.Count > agavanShips.Count){
					newShip = agavanShipGenerator.GenerateShip();
				}else{
					newShip = truaianShipGenerator.GenerateShip();	
				}
			}
			if (newShip.shipGenerator==truaianShipGenerator){
				truaianShips.Add(newShip);
			}else{
				agavanShips.Add(newShip);
			}
		}
		return newShip;
	}
}
