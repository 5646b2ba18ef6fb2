/*
 * Builds a random ship in fixed steps: grid rooms, hull, colour, airlocks, placement clear of
 * other ships, aliens, life support and a warp effect. Order matters, because placement measures
 * the finished hull and airlocks, and life support is sized from the aliens already aboard. Each
 * step is virtual, so subclasses replace only corner styles, colour or alien behaviour.
 */
using UnityEngine;
using System.Linq;
using System.Collections.Generic;
using EnumExtension;

public class RandomShipGenerator : ShipGenerator {

	public int lifeSupportSafeTime=-1;
	public int lifeSupportMaxPerRoom=600;
	public int lifeSupportGen;
	public int lifeSupportDangerousMinTime=60;
	public int lifeSupportDangerousMaxTime=30;

	public override Ship GenerateShip(){
		mission.shipCount++;
		Ship ship = world.MakeShip("Ship "+mission.shipCount);
		ship.shipGenerator = this;
		GenerateShipRooms(ship);
		AddShipHull(ship);
		SetShipColor(ship);
		GenerateShipAirlocks(ship);
		PlaceShip(ship);
		AddShipAliens(ship);
		AddShipLifeSupport(ship);
		AddShipWarpEffect(ship);
		return ship;
	}
	
	public virtual void GenerateShipRooms(Ship ship){
		// Rounded mean of three draws from -1 to 6; a result of 0 or less still gives one room.
		int count = mission.NormalDist(-1,7);
		if (count<=0){
			count = 1;
		}
		int startX = 100;
		int startY = 100;
		int dirStart = Random.Range(0,4);
		
		for(int i = 0; i < count;i++){
			Room r = world.MakeRoom(null,ship);
			if (i==0){
				r.SetPos(startX,startY,false);
				r.MakeOpen();
			}else{
				while(true){
					// Each new room joins an existing room on its first free side, checking from a
					// start direction chosen once per ship.
					Room r2 = ship.rooms[Random.Range(0,ship.rooms.Count-1)];
					bool stop = false;
					for(int dir=0;dir<4;dir++){
						if (!r2.connections.ContainsKey(World.directions[(dir+dirStart)%4])){
							r.SetPos(r2.GetPos()+World.directions[(dir+dirStart)%4].ToVector2(),false);
							r.MakeOpen();
							stop=true;
							break;
						}
					}
					if (stop){
						break;
					}
				}
			}
		}
	}
	
	public virtual void AddShipHull(Ship ship){
		List<GameObject> styles = GetCornerStyles(ship);
		
		// Half the ships use one corner style for every room, and the rest pick a style per room.
		if (Random.Range(0,2)==0){
			int styleNr = Random.Range(0,styles.Count);
			foreach (Room r in ship.rooms){
				r.AddHull(styles[styleNr]);
			}
		}else{
			foreach (Room r in ship.rooms){
				int styleNr = Random.Range(0,styles.Count);
				r.AddHull(styles[styleNr]);
			}
		}
	}
	
	public virtual List<GameObject> GetCornerStyles(Ship ship){
		List<GameObject> styles = new List<GameObject>();
		styles.Add(world.roundCornerPrefab);
		styles.Add(world.straightCornerPrefab);
		// Listed twice, so straight corners come up two times in three.
		styles.Add(world.straightCornerPrefab);
		return styles;
	}
	
	public virtual void SetShipColor(Ship ship){
		ship.SetColor(new Color(Random.Range(0.2f,1.4f),Random.Range(0.2f,1.4f),Random.Range(0.2f,1.4f)));
	}
	
	public virtual void GenerateShipAirlocks(Ship ship){
		int howMany = 0;
		// Each free side gets an airlock with chance 1/2, and the pass repeats until at least one
		// is added.
		while(howMany==0){
			foreach (Room r in ship.rooms){
				for (int dir=0;dir<4;dir++){
					if (!r.connections.ContainsKey(World.directions[dir]) && Random.Range(0,2)==0){
						howMany++;
						r.AddConnection((world.MakeAirlock()), World.directions[dir]);
					}
				}
			}
		}
	}

	public virtual void PlaceShip(Ship ship){
		Bounds shipBounds = ship.GetBounds();
		// Grows the bounds by 2 to 4 grid cells per axis to leave a gap between ships.
		shipBounds.Expand(new Vector3(Random.Range(2,5)*World.GRIDSIZE,Random.Range(2,5)*World.GRIDSIZE,0));
		// Snapped offset from the bounds centre to the ship position, so the bounds centre lands
		// on newPlacement.
		Vector2 offset = World.WorldToGridNearest(ship.transform.position-shipBounds.center);
		Vector2 newPlacement = Vector2.zero;
		
		bool good=false;
		while(!good){
			// Random walk of up to 8 cells per axis per step, until the bounds overlap no ship in
			// the world.
			newPlacement += new Vector2(Random.Range(-8,9),Random.Range(-8,9));
			shipBounds.center = newPlacement*World.GRIDSIZE;
			good=true; 
			foreach (Ship other in world.ships){
				if (other.GetBounds().Intersects(shipBounds)){
					good=false;
					break;
				}
			}
		}
		ship.SetGridPos(newPlacement+offset,false);
	}
	
	public virtual void AddShipAliens(Ship ship){
		int aliens = mission.NormalDist(1,ship.rooms.Count*5);
		// A crew is AI with chance 0.3 + 0.7 × 0.3 = 0.51, and AI crews from the second roll are
		// heavier.
		GameObject alienPrefab = Random.value<0.7f?world.alienPrefab:world.alienAiPrefab;
		float mass = mission.NormalDist(0.4f,0.7f);
		if (Random.value<0.3f){
			alienPrefab = world.alienAiPrefab;
			mass = mission.NormalDist(0.5f,1f);
		}
		ship.SetKinematic(false);

		foreach(Room r in ship.rooms){
			// The per-room cap is redrawn at every loop check, and aliens still left after the
			// last room are not placed.
			for(int i=0;i < mission.NormalDist(0,7) && aliens>0;i++){
				aliens--;
				r.AddAlien(world.MakeAlien(ship.color,alienPrefab,mass));
			}
		}
	}
	
	public virtual void AddShipLifeSupport(Ship ship){
		int soulNr = ship.objects.Count(z=>z is Alien); 
		ship.lifeSupportMax = ship.rooms.Count*lifeSupportMaxPerRoom;
		ship.lifeSupportGen = ship.rooms.Count*lifeSupportGen;
		if (Random.value < mission.lifeSupportDanger){
			ship.lifeSupport = mission.NormalDist(soulNr*lifeSupportDangerousMinTime,soulNr*lifeSupportDangerousMaxTime);
		}else{
			// -1 gives a full tank: rooms times 600 by default, so 1800 for three rooms.
			if (lifeSupportSafeTime==-1){
				ship.lifeSupport = ship.lifeSupportMax;
			}else{
				ship.lifeSupport = soulNr*lifeSupportSafeTime;
			}
		}
	}
	
	public virtual void AddShipWarpEffect(Ship ship){
		GameObject warpEffect = Object.Instantiate(world.warpPrefab);
		warpEffect.transform.position = ship.transform.position;
		ship.rooms[0].GetComponentInChildren<AudioSource>().PlayOneShot(ship.rooms[0].warpSound);
	}
}
