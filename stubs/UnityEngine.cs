// Stand-in for the Unity engine: a plain scene, no physics, rendering or particles. As in the
// engine, a destroyed object compares equal to null.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public class Object
	{
		internal static List<Object> loaded = new List<Object>();
		internal bool destroyed;

		public Object()
		{
			loaded.Add(this);
		}

		public string name;

		public static bool operator ==(Object a, Object b)
		{
			return (object)a == null || a.destroyed ? (object)b == null || b.destroyed : (object)a == (object)b;
		}

		public static bool operator !=(Object a, Object b)
		{
			return !(a == b);
		}

		public static T[] FindObjectsOfType<T>() where T : Object
		{
			List<T> found = new List<T>();
			foreach(T o in Resources.FindObjectsOfTypeAll<T>())
			{
				// Only components of objects in the scene are returned; Unity's FindObjectsOfType
				// also finds GameObjects.
				if(o is Component && (o as Component).gameObject.inScene) found.Add(o);
			}
			return found.ToArray();
		}

		public static void DontDestroyOnLoad(GameObject target)
		{
			target.kept = true;
		}

		public static void Destroy(Object obj)
		{
			// Takes effect at once, whereas Unity destroys at the end of the frame.
			obj.destroyed = true;
			loaded.Remove(obj);
			GameObject go = obj as GameObject;
			if(obj is Component) (obj as Component).gameObject.components.Remove(obj as Component);
			if(obj is GameObject)
			{
				go.inScene = false;
				foreach(Component c in go.components)
				{
					c.destroyed = true;
				}
				foreach(Transform child in go.transform.children)
				{
					Destroy(child.gameObject);
				}
			}
		}

		// Copies the object with its children and its components' public fields.
		public static Object Instantiate(Transform original)
		{
			// The copy keeps the original's name and copies only public fields; Unity appends
			// (Clone) to the name and also copies serialized private fields.
			GameObject copy = new GameObject(original.name);
			foreach(Component c in original.gameObject.components)
			{
				Component made = c is Transform ? copy.transform : copy.AddComponent(c.GetType());
				foreach(FieldInfo field in c.GetType().GetFields())
				{
					field.SetValue(made, field.GetValue(c));
				}
			}
			foreach(Transform child in original.children)
			{
				((Transform)Instantiate(child)).parent = copy.transform;
			}
			return copy.transform;
		}
	}

	public class GameObject : Object
	{
		internal List<Component> components = new List<Component>();
		internal bool inScene = true;
		internal bool kept;
		public Transform transform;

		public GameObject(string name)
		{
			this.name = name;
			transform = AddComponent<Transform>();
		}

		public Collider collider
		{
			get { return GetComponent<Collider>(); }
		}

		public T AddComponent<T>() where T : Component
		{
			return (T)AddComponent(typeof(T));
		}

		public Component AddComponent(Type type)
		{
			Component c = (Component)Activator.CreateInstance(type);
			c.gameObject = this;
			c.name = name;
			components.Add(c);
			return c;
		}

		public T GetComponent<T>() where T : Component
		{
			foreach(Component c in components)
			{
				if(c is T) return (T)c;
			}
			return null;
		}

		public T[] GetComponentsInChildren<T>() where T : Component
		{
			List<T> found = new List<T>();
			foreach(Component c in components)
			{
				if(c is T) found.Add((T)c);
			}
			foreach(Transform child in transform.children)
			{
				found.AddRange(child.gameObject.GetComponentsInChildren<T>());
			}
			return found.ToArray();
		}
	}

	public class Component : Object
	{
		public GameObject gameObject { get; internal set; }

		public Transform transform
		{
			get { return gameObject.transform; }
		}

		public Rigidbody rigidbody
		{
			get { return GetComponent<Rigidbody>(); }
		}

		public T GetComponent<T>() where T : Component
		{
			return gameObject.GetComponent<T>();
		}

		public T GetComponentInChildren<T>() where T : Component
		{
			T[] found = GetComponentsInChildren<T>();
			return found.Length > 0 ? found[0] : null;
		}

		public T[] GetComponentsInChildren<T>() where T : Component
		{
			return gameObject.GetComponentsInChildren<T>();
		}
	}

	public class MonoBehaviour : Component
	{
	}

	public class Transform : Component
	{
		internal List<Transform> children = new List<Transform>();
		private Transform parentTransform;
		public Vector3 position;
		public Vector3 rotation;

		public Transform parent
		{
			get { return parentTransform; }
			set
			{
				parentTransform = value;
				// A null parent throws here and the old parent keeps the child in its list; Unity
				// detaches the transform on null.
				value.children.Add(this);
			}
		}

		public Vector3 forward
		{
			// Always +z whatever the rotation, unlike Unity.
			get { return new Vector3(0f, 0f, 1f); }
		}

		public Transform FindChild(string name)
		{
			foreach(Transform child in children)
			{
				if(child.name == name) return child;
			}
			return null;
		}
	}

	public class Rigidbody : Component
	{
		public float drag;
	}

	public class ConfigurableJoint : Component
	{
		public float breakForce;
		public float breakTorque;
	}

	public class Renderer : Component
	{
	}

	public class Collider : Component
	{
		public Vector3 ClosestPointOnBounds(Vector3 position)
		{
			// Returns the collider's position whatever the argument; Unity returns the nearest
			// point on the bounds.
			return transform.position;
		}
	}

	public class ParticleSystem : Component
	{
		public float emissionRate;

		/// <summary>
		/// Does nothing here; Unity starts emitting.
		/// </summary>
		public void Play()
		{
		}
	}

	public class Texture2D : Object
	{
		public int height;

		public Texture2D(int width, int height)
		{
			this.height = height;
		}
	}

	public static class Resources
	{
		public static T[] FindObjectsOfTypeAll<T>() where T : Object
		{
			List<T> found = new List<T>();
			foreach(Object o in Object.loaded)
			{
				if(o is T) found.Add((T)o);
			}
			return found.ToArray();
		}
	}

	// A level load destroys each scene object that DontDestroyOnLoad did not keep.
	public static class Application
	{
		public static void LoadLevel()
		{
			foreach(GameObject go in Resources.FindObjectsOfTypeAll<GameObject>())
			{
				if(go.inScene && !go.kept && go.transform.parent == null) Object.Destroy(go);
			}
		}
	}

	public static class Time
	{
		public static float fixedDeltaTime = 0.02f;
	}

	public static class Mathf
	{
		public static float Pow(float f, float p)
		{
			return (float)Math.Pow(f, p);
		}
	}

	// Keys pressed and released in this frame.
	public static class Input
	{
		public static List<string> keysDown = new List<string>();
		public static List<string> keysUp = new List<string>();

		public static bool GetKeyDown(string key)
		{
			return keysDown.Contains(key);
		}

		public static bool GetKeyUp(string key)
		{
			return keysUp.Contains(key);
		}
	}

	public class WaitForSeconds
	{
		public float seconds;

		public WaitForSeconds(float seconds)
		{
			this.seconds = seconds;
		}
	}

	public struct Vector3
	{
		public float x, y, z;
		public static readonly Vector3 zero = new Vector3(0f, 0f, 0f);
		public static readonly Vector3 one = new Vector3(1f, 1f, 1f);

		public Vector3(float x, float y, float z)
		{
			this.x = x;
			this.y = y;
			this.z = z;
		}

		public static Vector3 operator +(Vector3 a, Vector3 b)
		{
			return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
		}

		public static Vector3 operator *(Vector3 a, float d)
		{
			return new Vector3(a.x * d, a.y * d, a.z * d);
		}
	}
}
