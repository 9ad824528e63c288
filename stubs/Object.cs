// Stand-in for the Unity engine: objects, game objects, components and scripts, with Instantiate,
// Destroy and the lookups the game's scripts call. Unity itself does not run here.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }

	[AttributeUsage(AttributeTargets.Field)]
	public class SerializeField : Attribute { }

	[AttributeUsage(AttributeTargets.Field)]
	public class HideInInspector : Attribute { }

	public class Object
	{
		string ownName = "";
		internal bool destroyed;

		// A component's name is its object's, as in Unity.
		public virtual string name
		{
			get { return ownName; }
			set { ownName = value; }
		}

		public static implicit operator bool(Object o) { return !ReferenceEquals(o, null) && !o.destroyed; }

		public static bool operator ==(Object a, Object b)
		{
			bool aNull = !a, bNull = !b;
			return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
		}

		public static bool operator !=(Object a, Object b) { return !(a == b); }
		public override bool Equals(object o) { return o is Object && this == (Object)o; }
		public override int GetHashCode() { return base.GetHashCode(); }

		public static T Instantiate<T>(T original) where T : Object
		{
			GameObject source = original as GameObject ?? (original as Component).gameObject;
			Dictionary<object, object> map = new Dictionary<object, object>();
			GameObject copy = source.CloneTree(map);
			copy.name = source.name + "(Clone)";
			// MemberwiseClone copies fields shallowly, and this loop only repoints fields that
			// hold an Object or an Object[]. So a List or any other reference the original holds
			// stays shared between original and copy, unlike Unity, which copies serialized fields
			// into the clone.
			foreach (object made in map.Values)
			{
				Rebind(made, map);
			}
			Engine.Spawned.Add(copy.name);
			return (T)map[original];
		}

		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
		{
			Object copy = Instantiate(original);
			Transform t = copy is GameObject ? ((GameObject)copy).transform : ((Component)copy).transform;
			t.position = position;
			t.rotation = rotation;
			return copy;
		}

		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
		{
			return (T)Instantiate((Object)original, position, rotation);
		}

		// Points every reference of a copied object that names part of the original at the copy.
		static void Rebind(object made, Dictionary<object, object> map)
		{
			for (Type type = made.GetType(); type != typeof(object); type = type.BaseType)
			{
				foreach (FieldInfo f in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					object value = f.GetValue(made);
					object mapped;
					if (value is Object && map.TryGetValue(value, out mapped))
					{
						f.SetValue(made, mapped);
					}
					else if (value is Object[])
					{
						Object[] items = (Object[])((Object[])value).Clone();
						for (int i = 0; i < items.Length; i++)
						{
							if (!ReferenceEquals(items[i], null) && map.TryGetValue(items[i], out mapped))
							{
								items[i] = (Object)mapped;
							}
						}
						f.SetValue(made, items);
					}
				}
			}
		}

		public static void Destroy(Object obj)
		{
			Destroy(obj, 0);
		}

		public static void Destroy(Object obj, float t)
		{
			if (obj)
			{
				Engine.destroyQueue.Add(new KeyValuePair<Object, float>(obj, Time.time + t));
			}
		}

		internal virtual void Kill()
		{
			destroyed = true;
		}

		public static T FindObjectOfType<T>() where T : Object
		{
			foreach (GameObject go in Engine.Objects())
			{
				if (go.activeInHierarchy)
				{
					T found = go.GetComponent<T>();
					if (found != null)
					{
						return found;
					}
				}
			}
			return null;
		}

		internal Object CloneObject()
		{
			return (Object)MemberwiseClone();
		}
	}

	public class GameObject : Object
	{
		public string tag = "Untagged";
		public int layer;
		internal bool active = true;
		internal bool prefab;
		internal List<Component> components = new List<Component>();

		public GameObject(string name)
		{
			this.name = name;
			AddComponent<Transform>();
			Engine.objects.Add(this);
		}

		public Transform transform { get { return (Transform)components[0]; } }
		public bool activeSelf { get { return active; } }

		public bool activeInHierarchy
		{
			get { return active && !destroyed && !prefab && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
		}

		public void SetActive(bool value)
		{
			// Only the flag changes here; unlike Unity, this stub does not call OnEnable or
			// OnDisable on the object's scripts.
			active = value;
		}

		public T AddComponent<T>() where T : Component, new()
		{
			T c = new T();
			c.gameObject = this;
			components.Add(c);
			return c;
		}

		public T GetComponent<T>() where T : class
		{
			foreach (Component c in components)
			{
				if (!c.destroyed && c is T)
				{
					return c as T;
				}
			}
			return null;
		}

		public T[] GetComponentsInChildren<T>() where T : class
		{
			List<T> found = new List<T>();
			// Inactive children are searched too, unlike Unity, whose GetComponentsInChildren()
			// with no argument skips inactive game objects.
			Collect(transform, found);
			return found.ToArray();
		}

		static void Collect<T>(Transform t, List<T> found) where T : class
		{
			foreach (Component c in t.gameObject.components)
			{
				if (!c.destroyed && c is T)
				{
					found.Add(c as T);
				}
			}
			foreach (Transform child in t.children)
			{
				Collect(child, found);
			}
		}

		internal GameObject CloneTree(Dictionary<object, object> map)
		{
			GameObject copy = new GameObject(name);
			copy.tag = tag;
			copy.layer = layer;
			copy.active = active;
			copy.components.Clear();
			map[this] = copy;
			foreach (Component c in components)
			{
				Component made = (Component)c.CloneObject();
				map[c] = made;
				copy.components.Add(made);
			}
			copy.transform.children = new List<Transform>();
			foreach (Transform child in transform.children)
			{
				Transform childCopy = child.gameObject.CloneTree(map).transform;
				childCopy.parentT = copy.transform;
				copy.transform.children.Add(childCopy);
			}
			copy.transform.parentT = null;
			return copy;
		}

		internal override void Kill()
		{
			base.Kill();
			foreach (Component c in components)
			{
				c.Kill();
			}
			foreach (Transform child in transform.children.ToArray())
			{
				child.gameObject.Kill();
			}
			if (transform.parent != null)
			{
				transform.parent.children.Remove(transform);
			}
			Engine.objects.Remove(this);
		}
	}

	public class Component : Object
	{
		public GameObject gameObject { get; internal set; }
		public Transform transform { get { return gameObject.transform; } }
		public override string name { get { return gameObject.name; } set { gameObject.name = value; } }
		public string tag { get { return gameObject.tag; } set { gameObject.tag = value; } }

		public T GetComponent<T>() where T : class
		{
			return gameObject.GetComponent<T>();
		}

		public T[] GetComponentsInChildren<T>() where T : class
		{
			return gameObject.GetComponentsInChildren<T>();
		}

		// Calls the named method on every script of this object, then of each parent in turn.
		public void SendMessageUpwards(string methodName, object value, SendMessageOptions options)
		{
			// options is ignored; Unity, when given RequireReceiver, reports an error if no script
			// has the method, and this stub does not.
			for (Transform t = transform; t != null; t = t.parent)
			{
				Engine.Send(t, methodName, value);
			}
		}
	}

	public class Behaviour : Component
	{
		public bool enabled = true;
	}

	public class YieldInstruction { }

	public class WaitForSeconds : YieldInstruction
	{
		internal float seconds;

		public WaitForSeconds(float seconds)
		{
			this.seconds = seconds;
		}
	}

	public class Coroutine : YieldInstruction
	{
		internal MonoBehaviour owner;
		internal IEnumerator routine;
		internal float resumeAt;
	}

	public class MonoBehaviour : Behaviour
	{
		internal bool awoken, started;

		public Coroutine StartCoroutine(IEnumerator routine)
		{
			Coroutine c = new Coroutine();
			c.owner = this;
			c.routine = routine;
			if (Engine.Advance(c))
			{
				Engine.coroutines.Add(c);
			}
			return c;
		}
	}
}
