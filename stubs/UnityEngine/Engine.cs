// A stand-in for the Unity engine: behaviours, messages, coroutines, prefab copies and the frame loop.
// Engine is the host's handle: it loads a fresh scene, runs frames and reports contacts.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine {
	public class MonoBehaviour : Behaviour {
		internal bool awoken;
		internal bool started;

		public Coroutine StartCoroutine(IEnumerator routine) {
			var c = new Coroutine { routine = routine, owner = this };
			Engine.coroutines.Add(c);
			Engine.Advance(c);
			return c;
		}

		public void StopCoroutine(Coroutine c) {
			if (c != null) {
				c.stopped = true;
			}
		}

		public void StopAllCoroutines() {
			foreach (var c in Engine.coroutines.Where(x => ReferenceEquals(x.owner, this))) {
				c.stopped = true;
			}
		}
	}

	public class YieldInstruction {
	}

	public class WaitForSeconds : YieldInstruction {
		internal float seconds;

		public WaitForSeconds(float seconds) {
			this.seconds = seconds;
		}
	}

	public class Coroutine : YieldInstruction {
		internal IEnumerator routine;
		internal MonoBehaviour owner;
		internal bool stopped;
		internal bool done;
		internal object waitFor;
		internal float resumeAt;
		internal int yieldFrame;
	}

	public static class Engine {
		internal static List<GameObject> objects = new List<GameObject>();
		internal static List<Object> pendingDestroys = new List<Object>();
		internal static List<Coroutine> coroutines = new List<Coroutine>();
		static List<Collider2D[]> contacts = new List<Collider2D[]>();
		static Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
		static bool loading;
		static float fixedTimeLeft;

		public static int frameCount { get; private set; }

		/// <summary>Exceptions thrown by the game's code, logged as Unity logs them.</summary>
		public static List<Exception> errors = new List<Exception>();

		/// <summary>Loads a fresh scene: build makes its objects, then all active behaviours wake.</summary>
		public static void Load(Action build) {
			objects.Clear();
			pendingDestroys.Clear();
			coroutines.Clear();
			contacts.Clear();
			errors.Clear();
			frameCount = 0;
			fixedTimeLeft = 0;
			Time.Reset();
			Input.Reset();
			Application.isQuitting = false;
			loading = true;
			try {
				build();
			} finally {
				loading = false;
			}
			foreach (var go in objects.ToList().Where(o => o.activeInHierarchy)) {
				foreach (var mb in go.components.OfType<MonoBehaviour>().ToList()) {
					Wake(mb);
				}
			}
		}

		public static void Frame(float seconds) {
			frameCount++;
			Time.Advance(seconds);
			fixedTimeLeft += Time.deltaTime;
			while (fixedTimeLeft >= Time.fixedDeltaTime - 1e-6f) {
				fixedTimeLeft -= Time.fixedDeltaTime;
				RunStarts();
				SendAll("FixedUpdate");
				Physics2D.Step(Time.fixedDeltaTime);
				// Only collision pairs get a stay message each fixed step here. Unity also sends
				// OnTriggerStay2D to trigger contacts, which this stub never sends.
				foreach (var pair in contacts.ToList()) {
					Collide(pair[0], pair[1], "OnCollisionStay2D");
				}
			}
			RunStarts();
			SendAll("Update");
			foreach (var c in coroutines.ToList()) {
				if (Ready(c)) {
					Advance(c);
				}
			}
			coroutines.RemoveAll(c => c.done || c.stopped);
			SendAll("LateUpdate");
			foreach (var o in pendingDestroys.ToList()) {
				DestroyNow(o);
			}
			pendingDestroys.Clear();
			Input.EndFrame();
		}

		/// <summary>A contact begins: trigger messages when either is a trigger, else a collision.</summary>
		public static void Touch(Collider2D a, Collider2D b) {
			if (a.isTrigger || b.isTrigger) {
				Message(a.gameObject, "OnTriggerEnter2D", b);
				Message(b.gameObject, "OnTriggerEnter2D", a);
			} else {
				contacts.Add(new[] { a, b });
				Collide(a, b, "OnCollisionEnter2D");
			}
		}

		/// <summary>
		/// Ending a contact between two colliders that are not triggers sends no OnCollisionExit2D
		/// here, unlike Unity, which sends it. Only trigger pairs get an exit message.
		/// </summary>
		public static void Untouch(Collider2D a, Collider2D b) {
			if (a.isTrigger || b.isTrigger) {
				Message(a.gameObject, "OnTriggerExit2D", b);
				Message(b.gameObject, "OnTriggerExit2D", a);
			}
			contacts.RemoveAll(p => (p[0] == a && p[1] == b) || (p[0] == b && p[1] == a));
		}

		static void Collide(Collider2D a, Collider2D b, string message) {
			if (!a || !b) {
				return;
			}
			Message(a.gameObject, message, new Collision2D(a, b));
			Message(b.gameObject, message, new Collision2D(b, a));
		}

		static void Message(GameObject go, string message, object argument) {
			if (!go.activeInHierarchy) {
				return;
			}
			foreach (var mb in go.components.OfType<MonoBehaviour>().ToList()) {
				Send(mb, message, argument);
			}
		}

		static IEnumerable<MonoBehaviour> Behaviours() {
			return objects.ToList().Where(o => o.activeInHierarchy).SelectMany(o => o.components.OfType<MonoBehaviour>().ToList());
		}

		static bool Running(MonoBehaviour mb) {
			return mb.enabled && !mb.destroyed && mb.gameObject.activeInHierarchy;
		}

		static void RunStarts() {
			foreach (var mb in Behaviours().ToList()) {
				if (!mb.started && mb.awoken && Running(mb)) {
					mb.started = true;
					Send(mb, "Start");
				}
			}
		}

		static void SendAll(string message) {
			foreach (var mb in Behaviours().ToList()) {
				if (mb.started && Running(mb)) {
					Send(mb, message);
				}
			}
		}

		internal static void Wake(MonoBehaviour mb) {
			if (loading) {
				return;
			}
			if (!mb.awoken) {
				mb.awoken = true;
				Send(mb, "Awake");
			}
			if (mb.enabled && !mb.destroyed) {
				Send(mb, "OnEnable");
			}
		}

		/// <summary>The object and all under it; with activeOnly, inactive children and what lies under them are left out.</summary>
		internal static IEnumerable<GameObject> Tree(GameObject go, bool activeOnly) {
			return new[] { go }.Concat(go.transform.children.Where(t => !activeOnly || (t.gameObject.active && !t.destroyed)).SelectMany(t => Tree(t.gameObject, activeOnly)));
		}

		internal static void ActivationChanged(GameObject root, bool nowActive) {
			if (loading) {
				return;
			}
			foreach (var go in Tree(root, true).ToList()) {
				foreach (var mb in go.components.OfType<MonoBehaviour>().ToList()) {
					if (nowActive) {
						Wake(mb);
					} else {
						Sleep(mb);
					}
				}
			}
		}

		static void Sleep(MonoBehaviour mb) {
			if (mb.awoken && mb.enabled) {
				Send(mb, "OnDisable");
			}
			mb.StopAllCoroutines();
		}

		/// <summary>
		/// Destroying here sends no OnDestroy message, unlike Unity, which calls OnDestroy on
		/// destroyed behaviours that had woken.
		/// </summary>
		static void DestroyNow(Object o) {
			if (o.destroyed) {
				return;
			}
			if (o is GameObject go) {
				if (go.activeInHierarchy) {
					ActivationChanged(go, false);
				}
				foreach (var each in Tree(go, false).ToList()) {
					each.destroyed = true;
					each.components.ForEach(c => c.destroyed = true);
					objects.Remove(each);
				}
				go.transform.parentTransform?.children.Remove(go.transform);
				go.transform.parentTransform = null;
			} else if (o is Component c) {
				if (c is MonoBehaviour mb && c.gameObject.activeInHierarchy) {
					Sleep(mb);
				}
				c.destroyed = true;
				c.gameObject.components.Remove(c);
			} else {
				o.destroyed = true;
			}
		}

		internal static void Send(MonoBehaviour mb, string message, object argument = null) {
			var key = (mb.GetType(), message);
			if (!methods.TryGetValue(key, out var method)) {
				for (var t = mb.GetType(); t != null && method == null; t = t.BaseType) {
					method = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
						.FirstOrDefault(m => m.Name == message && m.GetParameters().Length == (argument == null ? 0 : 1));
				}
				methods[key] = method;
			}
			if (method == null) {
				return;
			}
			try {
				method.Invoke(mb, argument == null ? null : new[] { argument });
			} catch (TargetInvocationException e) {
				Debug.LogException(e.InnerException);
			}
		}

		static bool Ready(Coroutine c) {
			if (c.done || c.stopped) {
				return false;
			}
			if (!c.owner || !c.owner.gameObject.activeInHierarchy) {
				c.stopped = true;
				return false;
			}
			if (c.waitFor is Coroutine inner) {
				return inner.done || inner.stopped;
			}
			if (c.waitFor is WaitForSeconds) {
				return Time.time >= c.resumeAt;
			}
			return frameCount > c.yieldFrame;
		}

		internal static void Advance(Coroutine c) {
			try {
				if (c.routine.MoveNext()) {
					c.waitFor = c.routine.Current;
					c.yieldFrame = frameCount;
					if (c.waitFor is WaitForSeconds wait) {
						c.resumeAt = Time.time + wait.seconds;
					}
				} else {
					c.done = true;
				}
			} catch (Exception e) {
				c.done = true;
				Debug.LogException(e);
			}
		}

		/// <summary>
		/// Copies a GameObject tree as Unity copies a prefab: new components, public fields copied,
		/// references inside the tree pointed at their copies, lists and arrays copied anew.
		/// </summary>
		internal static GameObject Copy(GameObject original) {
			var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
			var pairs = new List<(Component, Component)>();
			bool wasLoading = loading;
			loading = true;
			GameObject copy;
			try {
				copy = CopyTree(original, null, map, pairs);
				foreach (var (from, to) in pairs) {
					CopyFields(from, to, map);
				}
			} finally {
				loading = wasLoading;
			}
			if (copy.activeInHierarchy) {
				ActivationChanged(copy, true);
			}
			return copy;
		}

		static GameObject CopyTree(GameObject original, Transform parent, Dictionary<object, object> map, List<(Component, Component)> pairs) {
			var copy = original.transform is RectTransform ? new GameObject(original.name, typeof(RectTransform)) : new GameObject(original.name);
			copy.tag = original.tag;
			copy.active = original.active;
			copy.transform.parentTransform = parent;
			if (parent != null) {
				parent.children.Add(copy.transform);
			}
			copy.transform.localPos = original.transform.localPos;
			copy.transform.localAngle = original.transform.localAngle;
			copy.transform.localScl = original.transform.localScl;
			map[original] = copy;
			map[original.transform] = copy.transform;
			foreach (var c in original.components.Where(c => !(c is Transform))) {
				var made = copy.AddComponent(c.GetType());
				map[c] = made;
				pairs.Add((c, made));
			}
			foreach (var child in original.transform.children) {
				CopyTree(child.gameObject, copy.transform, map, pairs);
			}
			return copy;
		}

		static void CopyFields(Component from, Component to, Dictionary<object, object> map) {
			// Only public fields are copied here. Unity's Instantiate also copies private fields
			// marked SerializeField, and it copies plain serializable objects by value. Here such
			// an object is shared between the template and the copy.
			foreach (var field in from.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public)) {
				var type = field.FieldType;
				if (field.IsInitOnly || (type.IsGenericType && (type.GetGenericTypeDefinition() == typeof(Dictionary<,>) || type.GetGenericTypeDefinition() == typeof(HashSet<>)))) {
					continue;
				}
				var value = field.GetValue(from);
				if (value is Array array) {
					var copied = Array.CreateInstance(type.GetElementType(), array.Length);
					for (int i = 0; i < array.Length; i++) {
						copied.SetValue(Remap(array.GetValue(i), map), i);
					}
					value = copied;
				} else if (value is IList list && type.IsGenericType) {
					var copied = (IList)Activator.CreateInstance(type);
					foreach (var item in list) {
						copied.Add(Remap(item, map));
					}
					value = copied;
				} else {
					value = Remap(value, map);
				}
				field.SetValue(to, value);
			}
		}

		static object Remap(object value, Dictionary<object, object> map) {
			return value != null && map.TryGetValue(value, out var copy) ? copy : value;
		}
	}
}
