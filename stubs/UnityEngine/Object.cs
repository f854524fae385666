// Stand-in for Unity's scene objects (Object, GameObject, the component classes) and their life
// cycle: not Unity itself. Only what the game's scripts and examples call is here.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public enum HideFlags
	{
		None = 0,
		HideInInspector = 2,
	}

	public class Object
	{
		public virtual string name { get; set; }

		public HideFlags hideFlags { get; set; }

		/// <summary>
		/// As in Unity, an object that has been destroyed compares equal to null.
		/// </summary>
		internal virtual bool Destroyed => false;

		public static bool operator ==(Object a, Object b) => a is null || b is null ? (a ?? b)?.Destroyed != false : ReferenceEquals(a, b);

		public static bool operator !=(Object a, Object b) => !(a == b);

		public override bool Equals(object other) => ReferenceEquals(this, other);

		public override int GetHashCode() => base.GetHashCode();

		/// <summary>
		/// Copies the object with its components and children; the copy is named "X(Clone)".
		/// </summary>
		public static GameObject Instantiate(GameObject original)
		{
			var clones = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
			GameObject clone = original.Clone(null, clones);
			foreach (Component component in clone.Hierarchy.SelectMany(o => o.Components))
			{
				// References into the copied hierarchy point at the copies, as in Unity.
				foreach (FieldInfo field in Messages.Fields(component.GetType()))
				{
					object value = field.GetValue(component);
					if (value != null && clones.TryGetValue(value, out object copy))
					{
						field.SetValue(component, copy);
					}
				}
			}
			clone.name = original.name + "(Clone)";
			clone.Refresh(false);
			return clone;
		}

		/// <summary>
		/// The object is destroyed at the end of the frame, as in Unity.
		/// </summary>
		public static void Destroy(Object obj)
		{
			if (obj is GameObject gameObject)
			{
				GameObject.ToDestroy.Add(gameObject);
			}
		}

		public static T FindObjectOfType<T>() where T : Object
		{
			return GameObject.All.Where(o => o.activeInHierarchy)
							 .SelectMany(o => o.Components)
							 .OfType<T>()
							 .FirstOrDefault();
		}
	}

	public sealed class GameObject : Object
	{
		internal static readonly List<GameObject> All = new List<GameObject>();
		internal static readonly List<GameObject> ToDestroy = new List<GameObject>();

		internal readonly List<Component> Components = new List<Component>();
		private bool _activeSelf = true;
		private bool _destroyed;

		public GameObject(string name)
		{
			this.name = name;
			All.Add(this);
			Attach(new RectTransform());
		}

		public Transform transform => (Transform) Components[0];

		public GameObject gameObject => this;

		internal override bool Destroyed => _destroyed;

		public bool activeSelf => _activeSelf;

		public bool activeInHierarchy => _activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

		public void SetActive(bool value)
		{
			if (_activeSelf == value)
			{
				return;
			}
			bool wasActive = activeInHierarchy;
			_activeSelf = value;
			Refresh(wasActive);
		}

		/// <summary>
		/// Serialized array and string fields start empty rather than null, as Unity's serializer
		/// leaves them.
		/// </summary>
		public T AddComponent<T>() where T : Component
		{
			var component = (T) Activator.CreateInstance(typeof(T), true);
			foreach (FieldInfo field in Messages.Fields(typeof(T)).Where(Messages.IsSerialized))
			{
				if (field.GetValue(component) != null)
				{
					continue;
				}
				if (field.FieldType == typeof(string))
				{
					field.SetValue(component, string.Empty);
				}
				else if (field.FieldType.IsArray)
				{
					field.SetValue(component, Array.CreateInstance(field.FieldType.GetElementType(), 0));
				}
			}
			Attach(component);
			return component;
		}

		public T GetComponent<T>()
		{
			return Components.OfType<T>().FirstOrDefault();
		}

		public T[] GetComponents<T>()
		{
			return Components.OfType<T>().ToArray();
		}

		/// <summary>
		/// Searches this object first, then its children depth first, active or not.
		/// </summary>
		public T GetComponentInChildren<T>()
		{
			return Hierarchy.SelectMany(o => o.Components).OfType<T>().FirstOrDefault();
		}

		internal IEnumerable<GameObject> Hierarchy => new[] { this }.Concat(transform.Children.ToArray().SelectMany(t => t.gameObject.Hierarchy));

		private void Attach(Component component)
		{
			component.gameObject = this;
			Components.Add(component);
			(component as Behaviour)?.Sync();
		}

		/// <summary>
		/// Brings every behaviour below this object in line with its activity: Awake at the first
		/// activation, then OnEnable or OnDisable. Deactivation stops the coroutines.
		/// </summary>
		internal void Refresh(bool wasActive)
		{
			bool active = activeInHierarchy;
			if (active == wasActive)
			{
				return;
			}
			foreach (GameObject gameObject in Hierarchy.ToArray())
			{
				foreach (Behaviour behaviour in gameObject.Components.OfType<Behaviour>().ToArray())
				{
					behaviour.Sync();
					if (!active && behaviour is MonoBehaviour monoBehaviour)
					{
						monoBehaviour.StopAllCoroutines();
					}
				}
			}
		}

		internal static void DestroyPending()
		{
			foreach (GameObject gameObject in ToDestroy.ToArray())
			{
				gameObject.SetActive(false);
				gameObject.transform.SetParent(null);
				foreach (GameObject destroyed in gameObject.Hierarchy.ToArray())
				{
					foreach (Behaviour behaviour in destroyed.Components.OfType<Behaviour>().Where(b => b.Awoken))
					{
						behaviour.Call("OnDestroy");
					}
					All.Remove(destroyed);
					destroyed._destroyed = true;
				}
			}
			ToDestroy.Clear();
		}

		internal GameObject Clone(Transform parent, Dictionary<object, object> clones)
		{
			var clone = new GameObject(name) { _activeSelf = _activeSelf };
			clones[this] = clone;
			clone.transform.SetParent(parent);
			clones[transform] = clone.transform;
			foreach (Component component in Components)
			{
				Component copy = component == transform ? clone.transform : (Component) Activator.CreateInstance(component.GetType(), true);
				foreach (FieldInfo field in Messages.Fields(component.GetType()))
				{
					// A script's serialized fields are copied, as Unity's serializer does.
					if (field.DeclaringType.Assembly == typeof(Object).Assembly ? !Messages.Links.Contains(field.Name) : Messages.IsSerialized(field))
					{
						field.SetValue(copy, field.GetValue(component));
					}
				}
				clones[component] = copy;
				if (copy != clone.transform)
				{
					copy.gameObject = clone;
					clone.Components.Add(copy);
				}
			}
			foreach (Transform child in transform.Children.ToArray())
			{
				child.gameObject.Clone(clone.transform, clones);
			}
			return clone;
		}
	}

	public class Component : Object
	{
		public GameObject gameObject { get; internal set; }

		public Transform transform => gameObject.transform;

		internal override bool Destroyed => gameObject?.Destroyed == true;

		public override string name
		{
			get { return gameObject.name; }
			set { gameObject.name = value; }
		}

		public T GetComponent<T>()
		{
			return gameObject.GetComponent<T>();
		}

		public T GetComponentInChildren<T>()
		{
			return gameObject.GetComponentInChildren<T>();
		}
	}

	public class Transform : Component
	{
		internal readonly List<Transform> Children = new List<Transform>();
		private Transform _parent;

		public Vector3 position { get; set; }

		public Vector3 localScale { get; set; } = Vector3.one;

		public Transform parent
		{
			get { return _parent; }
			set { SetParent(value); }
		}

		public void SetParent(Transform parent)
		{
			bool wasActive = gameObject.activeInHierarchy;
			_parent?.Children.Remove(this);
			_parent = parent;
			_parent?.Children.Add(this);
			gameObject.Refresh(wasActive);
		}
	}

	public sealed class RectTransform : Transform
	{
		public Vector2 anchoredPosition { get; set; }

		public Vector2 sizeDelta { get; set; }
	}

	public class Behaviour : Component
	{
		private bool _enabled = true;

		internal bool Awoken;
		internal bool Live;
		internal bool Started;

		public bool enabled
		{
			get { return _enabled; }
			set
			{
				_enabled = value;
				Sync();
			}
		}

		internal void Sync()
		{
			if (gameObject.activeInHierarchy && !Awoken)
			{
				Awoken = true;
				Call("Awake");
			}
			bool live = _enabled && gameObject.activeInHierarchy;
			if (live != Live)
			{
				Live = live;
				Call(live ? "OnEnable" : "OnDisable");
			}
		}

		/// <summary>
		/// An exception in a message is logged and the game goes on, as in Unity.
		/// </summary>
		internal void Call(string message, params object[] arguments)
		{
			try
			{
				Messages.Find(GetType(), message)?.Invoke(this, arguments);
			}
			catch (TargetInvocationException exception)
			{
				Debug.LogException(exception.InnerException);
			}
		}
	}

	public class MonoBehaviour : Behaviour
	{
		public Coroutine StartCoroutine(IEnumerator routine)
		{
			return Coroutine.Start(this, routine);
		}

		public void StopCoroutine(Coroutine routine)
		{
			routine?.Stop();
		}

		public void StopAllCoroutines()
		{
			Coroutine.StopAll(this);
		}
	}

	/// <summary>
	/// Finds the message methods (Awake, Update, ...) and the fields of component types by
	/// reflection, as Unity does.
	/// </summary>
	internal static class Messages
	{
		private const BindingFlags Instance = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
		/// <summary>
		/// The stand-in's own fields that tie a component to its place and life cycle; a copy
		/// gets its own.
		/// </summary>
		internal static readonly HashSet<string> Links = new HashSet<string> { "<gameObject>k__BackingField", "Children", "_parent", "Awoken", "Live", "Started" };
		private static readonly Dictionary<(Type, string), MethodInfo> Methods = new Dictionary<(Type, string), MethodInfo>();

		internal static MethodInfo Find(Type type, string message)
		{
			if (!Methods.TryGetValue((type, message), out MethodInfo method))
			{
				for (Type t = type; method == null && t != typeof(Behaviour); t = t.BaseType)
				{
					method = t.GetMethod(message, Instance);
				}
				Methods[(type, message)] = method;
			}
			return method;
		}

		internal static IEnumerable<FieldInfo> Fields(Type type)
		{
			for (Type t = type; t != typeof(Object); t = t.BaseType)
			{
				foreach (FieldInfo field in t.GetFields(Instance))
				{
					yield return field;
				}
			}
		}

		internal static bool IsSerialized(FieldInfo field)
		{
			return (field.IsPublic || field.IsDefined(typeof(SerializeField))) && !field.IsDefined(typeof(NonSerializedAttribute));
		}
	}
}
