/*
 * Truaian side of the battle mission: ships get only straight hull corners and a yellow tint, and
 * every alien aboard is set to attack aliens from Agavan-made ships.
 */
using UnityEngine;
using System.Collections.Generic;

public class TruaianShipGenerator : RandomShipGenerator {
	
	public override List<GameObject> GetCornerStyles(Ship ship){
		List<GameObject> styles = new List<GameObject>();
		styles.Add(world.straightCornerPrefab);
		return styles;
	}
	
	public override void SetShipColor(Ship ship){
		ship.SetColor(new Color(mission.NormalDist(0.8f,1),mission.NormalDist(0.8f,1),mission.NormalDist(0,0.1f)));
	}
	
	public override void AddShipAliens(Ship ship){
		base.AddShipAliens(ship);
		foreach (InteriorObject io in ship.objects){
			if (io is Alien){
				MortalEnemy me = io.gameObject.AddComponent<MortalEnemy>();
				// The cast needs a running BattleRescueMission, whose agavanShipGenerator names
				// the enemy side.
				me.mortalEnemyGenerator = (mission as BattleRescueMission).agavanShipGenerator;
			}
		}
	}
}
