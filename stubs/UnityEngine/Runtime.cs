// A stand-in for the Unity engine: time, input, saved preferences, the application, cameras and the
// plain holders that would draw or play (nothing here renders or plays sound).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace UnityEngine {
	public static class Time {
		public static float time { get; private set; }
		public static float unscaledTime { get; private set; }
		public static float deltaTime { get; private set; }
		public static float unscaledDeltaTime { get; private set; }
		/// <summary>
		/// Fixed at 0.02 and read-only here, unlike Unity, where it can be set.
		/// </summary>
		public static float fixedDeltaTime { get { return 0.02f; } }
		public static float timeScale = 1;

		internal static void Reset() {
			time = unscaledTime = deltaTime = unscaledDeltaTime = 0;
			timeScale = 1;
		}

		internal static void Advance(float seconds) {
			unscaledDeltaTime = seconds;
			unscaledTime += seconds;
			deltaTime = seconds * timeScale;
			time += deltaTime;
		}
	}

	public enum KeyCode {
		None, Space, Escape, A, C, D, F, R, S, V, W, UpArrow, DownArrow, RightArrow, LeftArrow
	}

	/// <summary>What the host set for this frame; key and button changes are seen for one frame.</summary>
	public static class Input {
		static HashSet<KeyCode> held = new HashSet<KeyCode>(), down = new HashSet<KeyCode>(), up = new HashSet<KeyCode>();
		static bool[] button = new bool[3], buttonDown = new bool[3];
		static float scroll;

		public static Vector3 mousePosition;

		public static bool GetKey(KeyCode key) { return held.Contains(key); }
		public static bool GetKeyDown(KeyCode key) { return down.Contains(key); }
		public static bool GetKeyUp(KeyCode key) { return up.Contains(key); }
		public static bool GetMouseButton(int b) { return button[b]; }
		public static bool GetMouseButtonDown(int b) { return buttonDown[b]; }

		public static float GetAxis(string axis) {
			// Only the scroll axis gives a value; every other axis name returns 0, unlike Unity,
			// which reads the configured input axes.
			return axis == "Mouse ScrollWheel" ? scroll * 0.1f : 0;
		}

		public static float GetAxisRaw(string axis) {
			return GetAxis(axis);
		}

		public static Vector2 mouseScrollDelta { get { return new Vector2(0, scroll); } }

		public static void SetKey(KeyCode key, bool pressed) {
			if (pressed && held.Add(key)) {
				down.Add(key);
			} else if (!pressed && held.Remove(key)) {
				up.Add(key);
			}
		}

		public static void SetMouseButton(int b, bool pressed) {
			if (pressed && !button[b]) {
				buttonDown[b] = true;
			}
			button[b] = pressed;
		}

		public static void SetScroll(float notches) {
			scroll = notches;
		}

		internal static void EndFrame() {
			down.Clear();
			up.Clear();
			buttonDown = new bool[3];
			scroll = 0;
		}

		internal static void Reset() {
			EndFrame();
			held.Clear();
			button = new bool[3];
			mousePosition = Vector3.zero;
		}
	}

	/// <summary>Float preferences kept in a small file of key and value lines.</summary>
	public static class PlayerPrefs {
		static string file = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "station-playerprefs.txt");
		static Dictionary<string, float> values;

		public static string path { get { return file; } set { file = value; values = null; } }

		static Dictionary<string, float> Values() {
			if (values == null) {
				values = File.Exists(file)
					? File.ReadAllLines(file).Select(l => l.Split('\t')).Where(p => p.Length == 2).ToDictionary(p => p[0], p => float.Parse(p[1], CultureInfo.InvariantCulture))
					: new Dictionary<string, float>();
			}
			return values;
		}

		public static float GetFloat(string key, float defaultValue = 0) {
			return Values().TryGetValue(key, out float v) ? v : defaultValue;
		}

		public static void SetFloat(string key, float value) {
			Values()[key] = value;
			// Each set rewrites the whole file at once, unlike Unity, which writes preferences on
			// Save or on quit.
			File.WriteAllLines(file, values.Select(p => p.Key + "\t" + p.Value.ToString("R", CultureInfo.InvariantCulture)));
		}
	}

	public static class Application {
		public static bool isEditor;
		public static bool isQuitting;

		public static void Quit() {
			isQuitting = true;
		}
	}

	public static class Debug {
		public static void DrawLine(Vector3 start, Vector3 end) {
		}

		public static void DrawLine(Vector3 start, Vector3 end, Color color) {
		}

		public static void LogException(Exception e) {
			Engine.errors.Add(e);
			Console.Error.WriteLine(e);
		}
	}

	public static class Screen {
		/// <summary>
		/// Fixed at 1280 by 720 here, unlike Unity, which reports the real window size.
		/// </summary>
		public static int width { get { return 1280; } }
		public static int height { get { return 720; } }
	}

	public class Camera : Behaviour {
		public float orthographicSize = 5;
		public float fieldOfView = 60;
		public float nearClipPlane = 0.3f;
		public float farClipPlane = 1000;

		/// <summary>The first enabled camera of an active object tagged MainCamera.</summary>
		public static Camera main {
			get {
				return Engine.objects.Where(o => o.tag == "MainCamera" && o.activeInHierarchy)
					.Select(o => o.GetComponent<Camera>()).FirstOrDefault(c => c != null && c.enabled);
			}
		}

		float unitsPerPixel { get { return orthographicSize / (Screen.height / 2f); } }

		/// <summary>
		/// The mapping is orthographic for every camera and fieldOfView plays no part, unlike a
		/// Unity perspective camera.
		/// </summary>
		public Vector3 ScreenToWorldPoint(Vector3 p) {
			Vector3 pos = transform.position;
			return new Vector3(pos.x + (p.x - Screen.width / 2f) * unitsPerPixel, pos.y + (p.y - Screen.height / 2f) * unitsPerPixel, pos.z + p.z);
		}

		public Vector3 WorldToScreenPoint(Vector3 p) {
			Vector3 pos = transform.position;
			return new Vector3(Screen.width / 2f + (p.x - pos.x) / unitsPerPixel, Screen.height / 2f + (p.y - pos.y) / unitsPerPixel, p.z - pos.z);
		}
	}

	public static class GeometryUtility {
		/// <summary>The six planes of the orthographic view, their normals pointing inwards.</summary>
		public static Plane[] CalculateFrustumPlanes(Camera cam) {
			Vector3 c = cam.transform.position;
			float h = cam.orthographicSize, w = h * Screen.width / Screen.height;
			return new[] {
				new Plane(new Vector3(1, 0, 0), c - new Vector3(w, 0, 0)),
				new Plane(new Vector3(-1, 0, 0), c + new Vector3(w, 0, 0)),
				new Plane(new Vector3(0, 1, 0), c - new Vector3(0, h, 0)),
				new Plane(new Vector3(0, -1, 0), c + new Vector3(0, h, 0)),
				new Plane(new Vector3(0, 0, 1), c + new Vector3(0, 0, cam.nearClipPlane)),
				new Plane(new Vector3(0, 0, -1), c + new Vector3(0, 0, cam.farClipPlane))
			};
		}

		public static bool TestPlanesAABB(Plane[] planes, Bounds bounds) {
			foreach (var p in planes) {
				Vector3 e = bounds.extents;
				Vector3 far = bounds.center + new Vector3(Math.Sign(p.normal.x) * e.x, Math.Sign(p.normal.y) * e.y, Math.Sign(p.normal.z) * e.z);
				if (p.GetDistanceToPoint(far) < 0) {
					return false;
				}
			}
			return true;
		}
	}

	public static class RectTransformUtility {
		public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint) {
			return cam.WorldToScreenPoint(worldPoint);
		}
	}

	public class Material : Object {
	}

	public class Sprite : Object {
	}

	public class AudioClip : Object {
	}

	public class Renderer : Behaviour {
		public int sortingLayerID;
		public int sortingOrder;
	}

	public class SpriteRenderer : Renderer {
		public Sprite sprite;
		public Color color = Color.white;
		public bool flipY;
	}

	public class LineRenderer : Renderer {
		public Vector3[] positions = new Vector3[2];
		public Color startColor = Color.white;
		public Color endColor = Color.white;

		public void SetPosition(int index, Vector3 position) {
			positions[index] = position;
		}

		public void SetColors(Color start, Color end) {
			startColor = start;
			endColor = end;
		}
	}

	public class Light : Behaviour {
		public float intensity = 1;
		public Color color = Color.white;
	}

	public class AudioSource : Behaviour {
		public void PlayOneShot(AudioClip clip) {
		}
	}

	public class ParticleSystem : Component {
		public Color startColor = Color.white;
		public bool isPlaying = true;

		public void Stop() {
			isPlaying = false;
		}
	}

	public class Skybox : Behaviour {
		public Material material;
	}

	public class Canvas : Behaviour {
	}
}
