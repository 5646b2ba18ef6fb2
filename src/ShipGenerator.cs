/*
 * Base generator: InitMission must run before GenerateShip, which makes an empty ship tagged with
 * this generator so that callers can tell its side.
 */
using UnityEngine;

public class ShipGenerator : MonoBehaviour {

	protected Mission mission;
	protected World world;
	
	public void InitMission(Mission mission){
		this.mission = mission;
		world = World.inst;
	}

	public virtual Ship GenerateShip(){
		Ship ship = world.MakeShip("A Ship");
		ship.shipGenerator = this;
		
		return ship;
	}
}
