/*
 * Warp sparkle: gets a random particle colour with no red, stops emitting after 1.5 seconds and
 * destroys itself at 4, so live particles can fade out.
 */
using UnityEngine;

public class ParticleWarp : MonoBehaviour {

	protected float startTime;

	void Start(){
		startTime = Time.time;
		GetComponent<ParticleSystem>().startColor = new Color(0,Random.value+0.4f,Random.value+0.4f);
	}

	// Update is called once per frame
	void Update () {
		float deltaTime = Time.time-startTime;
		if (deltaTime > 1.5f){
			GetComponent<ParticleSystem>().Stop();
		}
		if (deltaTime > 4){
			Object.Destroy(gameObject);
		}
	}
}
