/*
 * Warp flash that spins ever faster and fades in with alpha equal to elapsed seconds. It grows
 * until 0.7 s, shrinks after 0.85 s and is destroyed after one second.
 */
using UnityEngine;

public class ShipWarp : MonoBehaviour {

	protected float startTime;
	protected SpriteRenderer sp;
	protected Vector3 rotateAcc = new Vector3(0,0,100f);

	void Start(){
		startTime = Time.time;
		sp = GetComponent<SpriteRenderer>();
	}

	// Update is called once per frame
	void Update () {
		float deltaTime = Time.time-startTime;
		// Spin speed rises 1% per frame, so it climbs faster at higher frame rates.
		rotateAcc*=1.01f;
		transform.eulerAngles+=rotateAcc * Time.deltaTime;

		sp.color = new Color(sp.color.r,sp.color.g,sp.color.b,deltaTime );
		if (deltaTime < 0.7f){
			transform.localScale *= (1+Time.deltaTime*8f);
		}
		if (deltaTime > 0.85f){
			transform.localScale *= (1-Time.deltaTime*12f);
		}

		if (deltaTime > 1){
			Object.Destroy(gameObject);
		}
	}
}
