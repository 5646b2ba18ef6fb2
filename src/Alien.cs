/*
 * A walking creature with hit points that steers toward a target with physics forces, reverses
 * when stuck, and darkens as it takes damage. FixedUpdate runs the walk step and applies exposure
 * damage while the creature is outside any room. Update replaces the hit colour with a
 * health-scaled tint shortly after each hit. Damage from each named source is limited to once per
 * second.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

public class Alien : InteriorObject, IPointerClickHandler {
    public  int                         maxHp                   = 3;
    public  int                         hp                      = 3;
    /// <summary>
    /// Time of the last accepted damage for each source, keyed by the timer name passed to
    /// GetDamage.
    /// </summary>
    public  Dictionary<string, float>   damageTimers            = new Dictionary<string, float>();
    public  float                       lastDamageTime          = 0.0f;

    public bool							hasWalkTarget	        = false;
	public Vector2						walkDir		            = Vector2.zero;
	public float						walkSpeed		        = 5.0f;
	public Vector3						walkTarget		        = Vector3.zero;
    public float                        walkPower               = 10.0f;
    /// <summary>
    /// Extra push added on collisions during a pause, and worn down again while moving.
    /// </summary>
    public float                        walkPowerStress         = 0.0f;
    public float                        maxWalkPower            = 40.0f;
    /// <summary>
    /// Seconds spent without movement, which drive the reverse-walk decision.
    /// </summary>
    public float                        stuckTime               = 0.0f;

    /// <summary>
    /// Walking pauses until this time, and zero means no pause.
    /// </summary>
    public float                        waitUntil               = 0f;
    public bool                         isAlive                 = true;
    public bool                         isMoving                = false;
    public bool                         walkReverse             = false;

    public Vector3                      lastPosition            = Vector3.zero;
    public float                        isMovingThreshold       = 0.05f;

    public UnityEngine.Color            deathColor;

    public override void                Start() {
        base.Start();

        // The starting speed is at least twice the moving threshold, so a walk at full speed
        // counts as moving.
        walkSpeed               	= Random.Range(isMovingThreshold * 2.0f, 3.0f);
        walkDir                 	= Random.insideUnitCircle.normalized;

        this.name                 = "Alien " + Random.Range(1, 1000);
    }

    public void                         Starve() {
        GetDamage(1, "starvation");
    }

    public void 						OnPointerClick(PointerEventData eventData) {
		GetDamage(1, "clicky");

        if (room != null) {
		    room.OnPointerClick(eventData);
        }
	}

    public void                         GetDamage(int amount, string timer = "none") {
        if (amount <= 0) return;

        // Two starvation hits 0.5 seconds apart deal damage once, while the "none" timer is never
        // limited.
        if (timer != "none") {
            if (damageTimers.ContainsKey(timer) && Time.time - damageTimers[timer] < 1f) {
                return;
            }

            damageTimers[timer]     = Time.time;
        }
        
        this.hp                   -= amount;
        this.lastDamageTime       = Time.time;

        // Death turns off the light and sets the death colour. With isAlive false, walking and the
        // tint refresh stop.
        if (this.hp == 0) {
            this.isAlive          = false;
            this.GetComponentInChildren<Light>().enabled    = false;
            this.SetSpriteColor(deathColor);
        }
    }

    void                                Update() {
        // 0.15 seconds after a hit, the tint is scaled by health, so at 1 of 3 hp the colour is
        // multiplied by 0.5. Clearing lastDamageTime makes this run once per hit.
        if (isAlive && lastDamageTime != 0f && Time.time - lastDamageTime > 0.15f) {
            SetSpriteColor(this.color * (0.25f + 0.75f * (float)hp / maxHp));
            lastDamageTime    = 0f;
        }
    }

	private void						FixedUpdate() {
        DoWalkTick();

        if (this.room == null && isAlive) {
            GetDamage(1, "subspace-exposure");
        }
    }

    private void                        DoWalkTick() {
        if (!isAlive) {
            return;
        }
        
        if (waitUntil > 0f && Time.time < waitUntil) {
            return;
        }
        
        waitUntil               = 0f;

        if (hasWalkTarget) {
            // Within 0.25 units the target counts as reached, and the stuck state resets.
            if ((this.transform.position - walkTarget).magnitude < 0.25f) {
                hasWalkTarget   = false;
                walkPowerStress = 0.0f;
                stuckTime       = 0.0f;
            }
        }

        if (hasWalkTarget) {
			walkDir                 = (this.transform.position - walkTarget).normalized * -1;

            // A stuck time between a random 2 to 3 seconds and 6 seconds reverses the walk, and
            // the walk goes forward again once the stuck time falls under a random 1 to 2 seconds.
            // Both thresholds are drawn again on every tick.
            if (stuckTime > Random.Range(2.0f, 3.0f) && stuckTime < 6.0f) {
                walkReverse         = true;
            }

            if (stuckTime < Random.Range(1.0f, 2.0f) && walkReverse) {
                walkReverse         = false;
            }

            if (walkReverse) {
			    walkDir             *= -1;
            }
        }
		
        if (this.room != null && isAlive) {
            // Force is applied only below walkSpeed, which works as a soft speed cap.
            if (this.body.velocity.magnitude < walkSpeed) {
                this.body.AddForce(walkDir * (walkPower + walkPowerStress));
            }
        }
		
		// This step's displacement must exceed the threshold times the step length, which means a
		// speed above 0.05 units per second with the default threshold.
		isMoving                    = (this.transform.position - lastPosition).magnitude > isMovingThreshold * Time.fixedDeltaTime;
		lastPosition                = this.transform.position;
		
        // While moving, stuck time decays 1.75 times faster than it builds up, and the stress push
        // decays at the same rate.
        if (!isMoving) {      
            stuckTime               += Time.fixedDeltaTime;
		} else if (stuckTime > 0.0f) {
			stuckTime               -= Time.fixedDeltaTime * 1.75f;

            if (walkPowerStress > 0.0f) {
                walkPowerStress     -= Time.fixedDeltaTime * 1.75f;
            }

            waitUntil               = 0f;
		}
    }
	
	public void							SetWalkTarget(Vector3 target) {
		// Setting the same target again keeps the current walk state.
		if (!hasWalkTarget || walkTarget != target) {
			hasWalkTarget			= true;
			walkTarget				= target; 
			walkDir					= walkTarget - this.transform.position;
            waitUntil               = 0f;

            // A slow alien that gets a target is given a new speed of at least 0.75.
            if (walkSpeed < 0.75f) {
                walkSpeed           = Random.Range(0.75f, 3.0f);
            }
		}
	}
	
	public void							OnCollisionEnter2D(Collision2D coll) {
		if (!hasWalkTarget) {	
			// Without a target, the alien bounces off along the contact normal with a random
			// spread and picks a new random speed.
			walkDir					= (coll.contacts[0].normal + Random.insideUnitCircle.normalized / 2).normalized;
			walkSpeed				= Random.Range(isMovingThreshold * 2.0f, 3.0f);
		} else {
            // A collision during a pause extends the pause by one second and adds extra push.
            if (waitUntil > 0f) {
                waitUntil++;
                walkPowerStress     += Random.Range(1f, 4f);
            }

			// If the collision's relative velocity is more than 90 degrees off the direction to
			// the target, walking pauses for half a second.
			if (Vector2.Angle(coll.relativeVelocity, walkTarget - this.transform.position) > 90f) {
				waitUntil			= Time.time + 0.5f;
			}
		}
	}
}
