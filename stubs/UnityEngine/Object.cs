// A stand-in for the Unity engine: objects, game objects, components and the transform hierarchy.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine {
	public class Object {
		internal bool destroyed;
		string objectName = "";

		public virtual string name { get { return objectName; } set { objectName = value; } }

		static bool Alive(Object o) {
			return !ReferenceEquals(o, null) && !o.destroyed;
		}

		public static implicit operator bool(Object o) {
			return Alive(o);
		}

		public static bool operator ==(Object a, Object b) {
			if (!Alive(a) || !Alive(b)) {
				return !Alive(a) && !Alive(b);
			}
			return ReferenceEquals(a, b);
		}

		public static bool operator !=(Object a, Object b) {
			return !(a == b);
		}

		public override bool Equals(object other) {
			return ReferenceEquals(this, other);
		}

		public override int GetHashCode() {
			return System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(this);
		}

		public override string ToString() {
			return name;
		}

		public static T Instantiate<T>(T original) where T : Object {
			if (original is GameObject go) {
				return (T)(Object)Engine.Copy(go);
			}
			var component = original as Component;
			var copy = Engine.Copy(component.gameObject);
			return (T)(Object)copy.components[component.gameObject.components.IndexOf(component)];
		}

		/// <summary>The components of type T on active objects, in the order the objects were made.</summary>
		public static T[] FindObjectsOfType<T>() where T : Object {
			return Engine.objects.Where(o => o.activeInHierarchy).SelectMany(o => o.GetComponents<T>()).ToArray();
		}

		public static void Destroy(Object o) {
			if (Alive(o)) {
				Engine.pendingDestroys.Add(o);
			}
		}
	}

	public sealed class GameObject : Object {
		/// <summary>
		/// Any string can be set as the tag here, unlike Unity, which throws for a tag that is not
		/// defined.
		/// </summary>
		public string tag = "Untagged";
		internal List<Component> components = new List<Component>();
		internal bool active = true;

		public Transform transform { get; private set; }

		public GameObject(string name = "GameObject", params Type[] types) {
			this.name = name;
			transform = types.Contains(typeof(RectTransform)) ? new RectTransform() : new Transform();
			transform.gameObject = this;
			components.Add(transform);
			Engine.objects.Add(this);
			foreach (var type in types.Where(t => !typeof(Transform).IsAssignableFrom(t))) {
				AddComponent(type);
			}
		}

		public bool activeSelf { get { return active; } }

		public bool activeInHierarchy {
			get { return active && !destroyed && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
		}

		public void SetActive(bool value) {
			if (active == value) {
				return;
			}
			bool was = activeInHierarchy;
			active = value;
			if (was != activeInHierarchy) {
				Engine.ActivationChanged(this, !was);
			}
		}

		public T AddComponent<T>() where T : Component {
			return (T)AddComponent(typeof(T));
		}

		public Component AddComponent(Type type) {
			var c = (Component)Activator.CreateInstance(type, true);
			c.gameObject = this;
			components.Add(c);
			if (activeInHierarchy && c is MonoBehaviour mb) {
				Engine.Wake(mb);
			}
			return c;
		}

		public T GetComponent<T>() {
			foreach (var c in components) {
				if (c is T t && !c.destroyed) {
					return t;
				}
			}
			return default(T);
		}

		public T[] GetComponents<T>() {
			return components.Where(c => !c.destroyed).OfType<T>().ToArray();
		}

		public T GetComponentInChildren<T>() {
			return GetComponentsInChildren<T>().FirstOrDefault();
		}

		public T[] GetComponentsInChildren<T>() {
			return activeInHierarchy ? Engine.Tree(this, true).SelectMany(g => g.GetComponents<T>()).ToArray() : new T[0];
		}

		public T GetComponentInParent<T>() {
			for (var t = transform; t != null; t = t.parent) {
				if (t.gameObject.activeInHierarchy) {
					var c = t.gameObject.GetComponent<T>();
					if (c != null) {
						return c;
					}
				}
			}
			return default(T);
		}
	}

	public class Component : Object {
		public GameObject gameObject { get; internal set; }

		public Transform transform { get { return gameObject.transform; } }

		public override string name { get { return gameObject.name; } set { gameObject.name = value; } }

		public T GetComponent<T>() {
			return gameObject.GetComponent<T>();
		}

		public T GetComponentInChildren<T>() {
			return gameObject.GetComponentInChildren<T>();
		}

		public T[] GetComponentsInChildren<T>() {
			return gameObject.GetComponentsInChildren<T>();
		}

		public T GetComponentInParent<T>() {
			return gameObject.GetComponentInParent<T>();
		}
	}

	public class Behaviour : Component {
		public bool enabled = true;
	}

	public class Transform : Component, IEnumerable {
		internal Transform parentTransform;
		internal List<Transform> children = new List<Transform>();
		internal Vector3 localPos;
		internal float localAngle;
		internal Vector3 localScl = Vector3.one;

		public Vector3 localPosition { get { return localPos; } set { localPos = value; } }

		public Vector3 localScale { get { return localScl; } set { localScl = value; } }

		public Vector3 lossyScale {
			get { return parent == null ? localScl : Scale(parent.lossyScale, localScl); }
		}

		internal float angle { get { return (parent == null ? 0 : parent.angle) + localAngle; } }

		public Vector3 position {
			get { return parent == null ? localPos : parent.TransformPoint(localPos); }
			set { localPos = parent == null ? value : parent.InverseTransformPoint(value); }
		}

		/// <summary>
		/// Only the z angle is kept: x and y read as 0 and are dropped on set, unlike Unity's full
		/// 3D rotation.
		/// </summary>
		public Vector3 eulerAngles {
			get { return new Vector3(0, 0, Normalize(angle)); }
			set { localAngle = value.z - (parent == null ? 0 : parent.angle); }
		}

		public Vector3 localEulerAngles {
			get { return new Vector3(0, 0, Normalize(localAngle)); }
			set { localAngle = value.z; }
		}

		public Quaternion rotation {
			get { return new Quaternion(angle); }
			set { eulerAngles = new Vector3(0, 0, value.angle); }
		}

		public Transform parent { get { return parentTransform; } set { SetParent(value); } }

		static float Normalize(float degrees) {
			degrees %= 360;
			return degrees < 0 ? degrees + 360 : degrees;
		}

		static Vector3 Scale(Vector3 a, Vector3 b) {
			return new Vector3(a.x * b.x, a.y * b.y, a.z * b.z);
		}

		public Vector3 TransformPoint(Vector3 point) {
			Vector2 turned = Vector2.Rotate(Scale(point, lossyScale), angle);
			Vector3 origin = position;
			return new Vector3(origin.x + turned.x, origin.y + turned.y, origin.z + point.z * lossyScale.z);
		}

		public Vector3 InverseTransformPoint(Vector3 point) {
			Vector3 scale = lossyScale;
			Vector3 origin = position;
			Vector2 turned = Vector2.Rotate(point - origin, -angle);
			return new Vector3(Divide(turned.x, scale.x), Divide(turned.y, scale.y), Divide(point.z - origin.z, scale.z));
		}

		static float Divide(float a, float b) {
			return b == 0 ? 0 : a / b;
		}

		public void SetParent(Transform newParent) {
			SetParent(newParent, true);
		}

		public void SetParent(Transform newParent, bool worldPositionStays) {
			Vector3 pos = position;
			float turn = angle;
			Vector3 scale = lossyScale;
			bool was = gameObject.activeInHierarchy;
			if (parentTransform != null) {
				parentTransform.children.Remove(this);
			}
			parentTransform = newParent;
			if (newParent != null) {
				newParent.children.Add(this);
			}
			if (worldPositionStays) {
				position = pos;
				eulerAngles = new Vector3(0, 0, turn);
				Vector3 parentScale = newParent == null ? Vector3.one : newParent.lossyScale;
				localScl = new Vector3(Divide(scale.x, parentScale.x), Divide(scale.y, parentScale.y), Divide(scale.z, parentScale.z));
			}
			if (was != gameObject.activeInHierarchy) {
				Engine.ActivationChanged(gameObject, !was);
			}
		}

		/// <summary>
		/// Only a direct child whose name equals childName matches, so a path such as a/b finds
		/// only a child with that whole name, unlike Unity, which walks the path down the
		/// hierarchy.
		/// </summary>
		public Transform Find(string childName) {
			return children.FirstOrDefault(c => c.gameObject.name == childName);
		}

		public IEnumerator GetEnumerator() {
			return children.ToList().GetEnumerator();
		}
	}

	public class RectTransform : Transform {
	}

	[AttributeUsage(AttributeTargets.Class)]
	public class ExecuteInEditMode : Attribute {
	}
}
