/*
 * Agavan side of the battle mission: ships get only round hull corners and a red tint, and every
 * alien aboard is set to attack aliens from Truaian-made ships.
 */
using UnityEngine;
using System.Collections.Generic;

public class AgavanShipGenerator : RandomShipGenerator {
	
	public override List<GameObject> GetCornerStyles(Ship ship){
		List<GameObject> styles = new List<GameObject>();
		styles.Add(world.roundCornerPrefab);
		return styles;
	}
	
	public override void SetShipColor(Ship ship){
		// Red is drawn near 0.8 to 1, green and blue near 0 to 0.1, each the mean of three uniform
		// draws.
		ship.SetColor(new Color(mission.NormalDist(0.8f,1),mission.NormalDist(0,0.1f),mission.NormalDist(0,0.1f)));
	}

	public override void AddShipAliens(Ship ship){
		base.AddShipAliens(ship);
		foreach (InteriorObject io in ship.objects){
			if (io is Alien){
				MortalEnemy me = io.gameObject.AddComponent<MortalEnemy>();
				me.mortalEnemyGenerator = (mission as BattleRescueMission).truaianShipGenerator;
			}
		}
	}
}
