/*
 * Points from the screen edge toward a ship that is outside the camera view, tinted in the ship's
 * colour, and turns on the child life support hint for that ship. Pointers hide for missing ships,
 * for fixed ships other than the sanctuary station, and for ships whose bounds fall inside the
 * view frustum. All pointers share the frustum planes: the first Update in a frame computes them,
 * and LateUpdate clears them for the next frame.
 */
using UnityEngine;
using UnityEngine.UI;

public class ShipPointer : UnityEngine.MonoBehaviour {
	public static Plane[]						planes;

	public Ship							ship;
	public Image						image;
	public RectTransform				rect;
	public LifeSupportHint				hint;

	public void 								Start() {
		rect						= GetComponent<RectTransform>();
		hint						= GetComponentInChildren<LifeSupportHint>();
	}

	public void									Update() {
		if (ship == null || (ship.isFixed && ship != World.inst.sanctuaryStation)) {
			image.enabled			= false;
			hint.gameObject.SetActive(false);
			return;
		}

		if (planes == null) {
			planes					= GeometryUtility.CalculateFrustumPlanes(Camera.main);
		}

		if (GeometryUtility.TestPlanesAABB(planes, ship.GetBounds())) {
			image.enabled			= false;
			hint.gameObject.SetActive(false);
			return;
		}

		image.enabled				= true;
		image.color					= ship.color;

		hint.ship					= ship;
		hint.gameObject.SetActive(true);

		Vector2 pos					= RectTransformUtility.WorldToScreenPoint(Camera.main, ship.rooms[0].transform.position);
		// This rectangle sits 15 pixels inside each screen edge. A ray from the ship's first room
		// on screen toward the centre enters it at the edge, and the pointer is placed there.
		Bounds bounds				= new Bounds(new Vector2(Screen.width / 2, Screen.height / 2), new Vector2(Screen.width - 30, Screen.height - 30));
		Ray ray						= new Ray(pos, bounds.center - (Vector3)pos);
		float rayDistance;
		bounds.IntersectRay(ray, out rayDistance);
		transform.position			= ray.GetPoint(rayDistance);

		RotateTo(pos);
		// Counter-rotates the hint so its text stays upright while the arrow turns.
		hint.gameObject.transform.localEulerAngles = transform.eulerAngles * -1;
	}

	public void									RotateTo(Vector3 pos) {
		Vector3 diff				= pos - transform.position;
		float rotationZ				= Mathf.Atan2(diff.y, diff.x) * Mathf.Rad2Deg;
		transform.rotation			= Quaternion.AngleAxis(rotationZ, Vector3.forward);
	}

	public void									LateUpdate() {
		planes						= null;
	}
}
