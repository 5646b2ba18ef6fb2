using UnityEngine;

/// <summary>
/// Camera control, zooming, pan
/// </summary>
public class CameraControl : MonoBehaviour {
	public float zoomLevel = 0;
	public Vector3 startDrag;
	public GameObject mainMenu;
	public float minZoom = 1.0f;
	public float maxZoom = 50.0f;
	public float panSpeed = 1.0f;
	public float zoomSpeed = 1.0f;

	void Start() {
		// zoomLevel mirrors the orthographic size.
		zoomLevel = GetComponent<Camera>().orthographicSize;
	}

	public void SetPosition(Vector2 position) {
		// Z of -10 keeps the camera in front of the 2D scene at z=0.
		transform.position = (Vector3)position + new Vector3(0,0,-10);
	}
	
	public void SetZoom(float zoom) {
		zoomLevel = Mathf.Clamp(zoom, minZoom, maxZoom);
		GetComponent<Camera>().orthographicSize = zoomLevel;
	}
	
	void Update() {

		if (!World.inst.isPaused) {

			// zoom
			if (Input.GetAxis("Mouse ScrollWheel") < 0 && zoomLevel < maxZoom || Input.GetKey(KeyCode.R) ) {
				ZoomOrthoCamera(
					Camera.main.ScreenToWorldPoint(Input.mousePosition),
					-1.0f
				);
			}
			if (Input.GetAxis("Mouse ScrollWheel") > 0 && zoomLevel > minZoom || Input.GetKey(KeyCode.F) ) {
				ZoomOrthoCamera(
					Camera.main.ScreenToWorldPoint(Input.mousePosition),
					1.0f
				);
			}

			// keyboard pan
			if (Input.GetKeyDown(KeyCode.A) || Input.GetKey(KeyCode.A) || Input.GetKeyDown(KeyCode.LeftArrow) || Input.GetKey(KeyCode.LeftArrow)) {
				// Unscaled time keeps panning working in slow time. Multiplying by zoomLevel keeps
				// the on-screen speed similar at every zoom. Because of else-if, only one
				// direction moves per frame.
				Camera.main.transform.position += new Vector3 (-1, 0, 0) * Time.unscaledDeltaTime * zoomLevel * panSpeed;
			} else if (Input.GetKeyDown(KeyCode.S) || Input.GetKey(KeyCode.S) || Input.GetKeyDown(KeyCode.DownArrow) || Input.GetKey(KeyCode.DownArrow)) {
				Camera.main.transform.position += new Vector3 (0, -1, 0) * Time.unscaledDeltaTime * zoomLevel * panSpeed;
			} else if (Input.GetKeyDown(KeyCode.W) || Input.GetKey(KeyCode.W) || Input.GetKeyDown(KeyCode.UpArrow) || Input.GetKey(KeyCode.UpArrow)) {
				Camera.main.transform.position += new Vector3 (0, 1, 0) * Time.unscaledDeltaTime * zoomLevel * panSpeed;
			} else if (Input.GetKeyDown(KeyCode.D) || Input.GetKey(KeyCode.D) || Input.GetKeyDown(KeyCode.RightArrow) || Input.GetKey(KeyCode.RightArrow)) {
				Camera.main.transform.position += new Vector3 (1, 0, 0) * Time.unscaledDeltaTime * zoomLevel * panSpeed;
			}
			
			// drag pan
			if (Input.GetMouseButtonDown(1)) {
				startDrag = Camera.main.ScreenToWorldPoint(Input.mousePosition);
			}
			if (Input.GetMouseButton(1)) {
				// startDrag stays a fixed world point, so moving the camera by the offset keeps
				// the grabbed point under the cursor.
				Vector3 direction = Camera.main.ScreenToWorldPoint(Input.mousePosition) - startDrag;
				transform.position -= direction;
			}
		}

		// menu - outside unscaled time!
		if (Input.GetKeyUp(KeyCode.Escape)) {
			mainMenu.SetActive(!mainMenu.activeSelf);
		}
	}

	/// <summary>
	/// Zooms the towards a specific place relative to the screen
	/// </summary>
	/// <param name="zoomTowards">Zoom towards, in screen coordinates</param>
	/// <param name="amount">trivalue: 1 or -1</param>
	void ZoomOrthoCamera(Vector3 zoomTowards, float amount)
	{
		// With size 10 and amount 1, the camera moves 10% toward the point and the size becomes 9.
		// zoomTowards is a world point here. The shift follows the size change that clamping leaves,
		// so there is none at a limit.
		float multiplier = (GetComponent<Camera>().orthographicSize - Mathf.Clamp(GetComponent<Camera>().orthographicSize - amount * zoomSpeed, minZoom, maxZoom)) / GetComponent<Camera>().orthographicSize;
		transform.position += (zoomTowards - transform.position) * multiplier;
		GetComponent<Camera>().orthographicSize -= amount * zoomSpeed;
		GetComponent<Camera>().orthographicSize = Mathf.Clamp(GetComponent<Camera>().orthographicSize, minZoom, maxZoom);
		zoomLevel = GetComponent<Camera>().orthographicSize;
	}
}
