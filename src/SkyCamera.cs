/*
 * Moves the camera's field of view toward targetFov at changeSpeed degrees per unscaled second, so
 * it keeps changing while time is paused or slowed.
 */
using UnityEngine;

/// <summary>
/// Animating the FOV for jummps. To make the motion not overwhelming
/// </summary>
public class SkyCamera : MonoBehaviour {
	public Skybox skybox;
	public Camera cam;

	public float targetFov = 40;
	public float changeSpeed = 10;

	void Start () {
		cam = GetComponent<Camera>();
		skybox = GetComponent<Skybox>();
	}

	void Update () {
		if (cam.fieldOfView <= targetFov) {
			cam.fieldOfView += Time.unscaledDeltaTime * changeSpeed;
			// Clamping stops overshoot: from 30 toward 40 at speed 10 it lands on 40 after one
			// second.
			if (cam.fieldOfView >= targetFov) {
				cam.fieldOfView = targetFov;
			}
		} else if (cam.fieldOfView > targetFov) {
			cam.fieldOfView -= Time.unscaledDeltaTime * changeSpeed;
			if (cam.fieldOfView <= targetFov) {
				cam.fieldOfView = targetFov;
			}
		}
	}
}
