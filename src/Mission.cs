/*
 * Base for a mission. It clears the world, plays the intro, builds the base and starts a timer,
 * while Update recounts souls and spawns ships each frame. Subclasses override Run and tune
 * maxActiveShips, maxShips, inbetweenWarp and lifeSupportDanger, which the spawner and ship
 * generators read. StartTime and StopTime bracket the timed part, and the fastest successful time
 * is kept in PlayerPrefs under a key built from the object's name.
 */
using UnityEngine;
using System.Collections;
using System.Linq;

public class Mission : MonoBehaviour {

	public float startTime;
	public float currentTime;
	public bool started=false;
	public float bestTime;

	public World world;
	public Material skybox;
	public MissionWindow introWindow;
	public bool skipIntro=false;

	public int activeShips;
	public int maxActiveShips;

	public float lastWarp;
	public float nextWarp;

	public int inNeedSouls;
	public int savedSouls;
	public int lostSouls;
	public int totalSouls;
	public int shipCount;
	public float lifeSupportDanger;

	public int seed = 42;
	public float inbetweenWarp=10;
	public int maxShips=1000;
	public bool podPulsarEnabled=true;
	public bool crowdOrdersEnabled=true;
	public bool smallScalePulsarEnabled=true;
	public ShipGenerator shipGenerator;

	public virtual void Start(){
		world = World.inst;
		bestTime = PlayerPrefs.GetFloat("BestTime."+gameObject.name);
	}

	public virtual void InitWorld(){
		world = World.inst;
		world.Clear();
		World.inst.cameraControl.SetPosition(Vector2.zero);
		World.inst.cameraControl.SetZoom(30);
		if (shipGenerator!=null){
			shipGenerator.InitMission(this);
		}
	}

	public virtual IEnumerator Run(){
		InitWorld();
		yield return StartCoroutine(DoIntro());
		world.MakeBase();
		StartTime();
	}
	
	public virtual void StartTime(){
		started = true;
		startTime = Time.time;
		currentTime = 0;
		if (world.isPaused){
			world.TogglePause();
		}
		if (world.inSlowTime){
			world.ToggleSlowTime();
		}
	}
	
	public IEnumerator ZoomToStarField(){
		// Widens the sky camera to 179 degrees, swaps in this mission's skybox there, then settles
		// at 150.
		World.inst.skyCamera.targetFov = 179;
		World.inst.skyCamera.changeSpeed = 50;
		while(World.inst.skyCamera.cam.fieldOfView!=179){
			yield return null;
		}
		World.inst.skyCamera.skybox.material = skybox;
		World.inst.skyCamera.targetFov = 150;
		World.inst.skyCamera.changeSpeed = 50;
		while(World.inst.skyCamera.cam.fieldOfView!=150){
			yield return null;
		}	
	}
	
	public IEnumerator DoIntro(){ 
		if (skipIntro==false){
			introWindow.Show(this);
			while (introWindow.IsActive()){
				yield return null;
			}
			if (introWindow.result==MissionWindowResult.SkipMission || introWindow.result==MissionWindowResult.NextMission){
				world.NextMission();
			}
		}
		// Reset so that a retry skips the intro only once.
		skipIntro=false;
	}
	
	public virtual void StopTime(bool success=true){
		started=false;
		if (success){
			// PlayerPrefs gives 0 for a missing key, so 0 means no time has been stored yet.
			if (bestTime==0 || currentTime<bestTime){
				bestTime = currentTime;
				PlayerPrefs.SetFloat("BestTime."+gameObject.name,bestTime);
			}
		}
		if (world.inSlowTime){
			world.ToggleSlowTime();
		}
		if (!world.isPaused){
			world.TogglePause();
		}
	}

	public virtual void End(){
		StopAllCoroutines();
		if (introWindow!=null){
			introWindow.Hide();
		}
		currentTime=0;
	}
	
	public float NormalDist(float min, float max){
		// The mean of three uniform draws gives a bell-shaped value within min..max that peaks at
		// the middle.
		return (Random.Range(min,max)+Random.Range(min,max)+Random.Range(min,max))/3f;
	}
	public int NormalDist(int min, int max){
		// Unity's int Random.Range excludes max, so NormalDist(-1,7) rounds the mean of draws from
		// -1 to 6.
		return Mathf.RoundToInt((Random.Range(min,max)+Random.Range(min,max)+Random.Range(min,max))/3f);
	}
	
	public void Update(){
		if (!started){
			return;
		}
		

		// During slow time unscaled time is added, so slowing the game does not slow the mission
		// clock.
		if (World.inst.inSlowTime && !World.inst.isPaused){
			currentTime+=Time.unscaledDeltaTime;
		}else{
			currentTime+=Time.deltaTime;
		}
		if (PlayerPrefs.GetFloat("BestTime."+gameObject.name)!=bestTime){
			PlayerPrefs.SetFloat("BestTime."+gameObject.name,bestTime);
		}
		
		// Ships not yet fixed are active; souls on fixed ships are saved, and dead souls are lost.
		activeShips = world.ships.Count(x=>!x.isFixed);
		inNeedSouls = world.souls.Count(x=>x.isAlive && x.ship != null && !x.ship.isFixed);
		savedSouls=world.souls.Count(x=>x.isAlive && x.ship != null && x.ship.isFixed);
		lostSouls=world.souls.Count(x=>!x.isAlive);
		if (activeShips<maxActiveShips && world.ships.Count() < maxShips){
			if (Time.time > nextWarp){
				GenerateShip();
				lastWarp = Time.time;
				// With inbetweenWarp 2, the delay lies between 0 and 2 seconds and is most often
				// near 1.
				nextWarp=Time.time+NormalDist(0,inbetweenWarp);
			}
		}else{
			// While spawning is blocked, the next warp keeps moving ahead, so a freed slot still
			// waits a fresh delay.
			nextWarp=Time.time+NormalDist(0,inbetweenWarp);
		}
	}

	public virtual Ship GenerateShip(){
		if (world.ships.Count() < maxShips){
			return shipGenerator.GenerateShip();
		}
		return null;
	}
}
