/*
 * Makes an alien hunt and hurt aliens from ships of one chosen generator. Update searches through
 * FindEnemy every few seconds, walks toward the target it finds and drops the target after a
 * while. Collisions then deal damage and add walk stress to the enemy.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public class MortalEnemy : MonoBehaviour {

	protected Alien alien;
	public ShipGenerator mortalEnemyGenerator;
	public Alien targetEnemy;
	public float lastLook;
	public float sightRange=10f;
	public float lookAgainTime=2f;

	void Awake () {
		alien = GetComponent<Alien>();
	}
	
	// Update is called once per frame
	public void Update () {
		if (alien==null || !alien.isAlive){
			return;
		}
		// Searches are spaced 2 to 5 seconds apart, redrawn after each look.
		if (targetEnemy==null && Time.time-lastLook>lookAgainTime){
			Alien e = FindEnemy();
			lastLook = Time.time;
			lookAgainTime = Random.Range(2f,5f);
			if (e!=null){
				targetEnemy=e;
				alien.SetWalkTarget(e.transform.position);
				alien.walkSpeed = Random.Range(2f,3f);
			}
		}else if (targetEnemy!=null){
			// A chase ends when the walk target is gone, 10 seconds pass since the last look, or
			// the target dies; the next search follows after 0.5 seconds.
			if (alien.hasWalkTarget==false || Time.time-lastLook > 10f || !targetEnemy.isAlive){
				targetEnemy=null;
				lookAgainTime = 0.5f;
			}
		}
	}

	public void OnCollisionEnter2D(Collision2D coll){
		if (!alien.isAlive){
			return;
		}
		Alien a = coll.collider.GetComponent<Alien>();
		if (a!=null && a.originShip.shipGenerator==mortalEnemyGenerator){
			a.GetDamage(1,"mortal-enemy-"+gameObject.name);
			targetEnemy=a;
			// The int range excludes its max, so stress rises by 0 to 9.
			a.walkPowerStress += Random.Range(0,10);
			if (a.isAlive){
				alien.SetWalkTarget(a.transform.position);
			}
		}
	}

	public void OnCollisionStay2D(Collision2D coll){
		if (targetEnemy==null){
			return;
		}
		Alien a = coll.collider.GetComponent<Alien>();
		if (a!=null && a==targetEnemy){
			// Runs on every physics step while the two stay in contact, so stress builds as long
			// as they touch.
			a.walkPowerStress += Random.Range(0f,1f);
		}
	}

	public Alien FindEnemy(){
		HashSet<Room> rooms = new HashSet<Room>();
		if (alien.room==null){
			return null;
		}
		rooms.Add(alien.room);
		// Candidate rooms are the alien's room, the rooms linked to it through roomLocks, and the
		// rooms linked to those.
		rooms.UnionWith(alien.room.roomLocks.Values);
		foreach (Room r in alien.room.roomLocks.Values){
			rooms.UnionWith(r.roomLocks.Values);
		}

		List<Alien> enemies = new List<Alien>();
		foreach(Room r in rooms){
			foreach(InteriorObject io in r.objects.Where( x => x is Alien && x.originShip.shipGenerator==mortalEnemyGenerator && (x.transform.position-transform.position).magnitude < sightRange)){
				if ((io as Alien).isAlive){
					enemies.Add(io as Alien);
				}
			}
		}
		if (enemies.Count==0){
			return null;
		}

		// Sorted nearest first, so the closest visible enemy is preferred.
		enemies = enemies.OrderBy( x => (x.transform.position-transform.position).sqrMagnitude ).ToList();

		foreach (Alien enemy in enemies){
			Vector3 dir = enemy.transform.position-transform.position;
			RaycastHit2D[] hits = Physics2D.RaycastAll(transform.position,dir,sightRange);
			foreach(RaycastHit2D hit in hits){
				// A ship collider on the ray blocks sight, so this enemy is skipped and the next
				// one is tried.
				if (hit.collider.GetComponent<Ship>()){
					break;
				}
				Alien a = hit.collider.GetComponent<Alien>();
				if (a==enemy){
					return a;
				}
				// Any living enemy hit on the ray is returned, even one the ray was not aimed at.
				if (a!=null && a.originShip.shipGenerator==mortalEnemyGenerator && a.isAlive){
					return a;
				}
			}
		}
		return null;
	}

}    
