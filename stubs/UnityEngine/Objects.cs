// A stand-in for the Unity engine, not the engine: the attributes, objects and components that
// PositionInFOV and its host call, and no more. Nothing renders; the host creates the objects and
// sends Start, Update and LateUpdate.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using N = System.Numerics;

namespace UnityEngine {
	public class ExecuteInEditMode : Attribute {}
	public class AddComponentMenu : Attribute {
		public AddComponentMenu(string menuName) {}
	}
	public class SerializeField : Attribute {}

	public class Object {
		// True when the object is not null, as `if(Camera.main)` asks.
		public static implicit operator bool(Object o) => o is not null;
	}

	public class GameObject : Object {
		readonly List<Component> components = new List<Component>();
		public Transform transform { get; }

		// The name is not kept: nothing reads it.
		public GameObject(string name) {
			transform = new Transform { gameObject = this };
		}
		public T AddComponent<T>() where T : Component, new() {
			T component = new T { gameObject = this };
			components.Add(component);
			return component;
		}
		public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
		// Its own components and its descendants', found through Transform.parent.
		public T[] GetComponentsInChildren<T>() {
			return components.OfType<T>().Concat(transform.children.SelectMany(child => child.gameObject.GetComponentsInChildren<T>())).ToArray();
		}
	}

	public class Component : Object {
		public GameObject gameObject { get; internal set; }
		public Transform transform => gameObject.transform;
		// The Camera on the same GameObject, or null.
		public Camera camera => gameObject.GetComponent<Camera>();
	}

	public class MonoBehaviour : Component {
		// Calls the named method, public or not, at once: the component only passes a time of 0.
		public void Invoke(string methodName, float time) {
			GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).Invoke(this, null);
		}
	}

	// Poses are world poses: parent only links the hierarchy, and a child does not follow its parent.
	public class Transform : Component {
		internal readonly List<Transform> children = new List<Transform>();
		Transform _parent;
		public Vector3 position;
		public Quaternion rotation = Quaternion.identity;
		public Vector3 localScale = new Vector3(1, 1, 1);

		public Transform parent {
			get { return _parent; }
			set {
				_parent?.children.Remove(this);
				_parent = value;
				value?.children.Add(this);
			}
		}
		public Vector3 forward => rotation * new Vector3(0, 0, 1);
		public Vector3 up => rotation * Vector3.up;
		public Vector3 TransformPoint(Vector3 point) => position + rotation * new Vector3(localScale.n * point.n);
		public Vector3 InverseTransformPoint(Vector3 point) {
			return new Vector3(N.Vector3.Transform((point - position).n, N.Quaternion.Inverse(rotation.q)) / localScale.n);
		}
	}

	public class Camera : MonoBehaviour {
		// Vertical, in degrees.
		public float fieldOfView = 60;
		// Set by the host; null when there is none.
		public static Camera main;
	}

	public class Mesh : Object {
		public Bounds bounds;
	}

	public class MeshFilter : Component {
		public Mesh sharedMesh;
		// The same Mesh here: there are no mesh instances to make.
		public Mesh mesh => sharedMesh;
	}

	public static class Application {
		// Set by the host.
		public static bool isPlaying, isEditor;
	}

	public static class Debug {
		public static void Log(object message) => Console.WriteLine(message);
		public static void LogError(object message) => Console.WriteLine(message);
	}

	// Nothing reads the curve.
	public class AnimationCurve {
		public static AnimationCurve EaseInOut(float timeStart, float valueStart, float timeEnd, float valueEnd) => new AnimationCurve();
	}
}
