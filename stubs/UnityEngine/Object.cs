// Stand-in for the Unity engine's object model: objects, GameObjects, Transforms, components,
// MonoBehaviours with coroutines and ScriptableObjects. No rendering, no editor.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public class Object
	{
		/// <summary>
		/// Every object alive, scene objects and assets alike (Resources.FindObjectsOfTypeAll).
		/// </summary>
		internal static readonly List<Object> s_Live = new List<Object>();
		/// <summary>
		/// Objects given to Destroy; they go at the end of the frame being played.
		/// </summary>
		internal static readonly List<Object> s_PendingDestroy = new List<Object>();
		private static int s_NextInstanceId = 1;

		internal bool m_Destroyed;
		/// <summary>
		/// Set for assets (Resources, bundles): they are not part of the scene.
		/// </summary>
		internal bool m_IsAsset;
		private int m_InstanceId;

		public Object()
		{
			m_InstanceId = s_NextInstanceId++;
			s_Live.Add(this);
		}

		public virtual string name { get; set; }

		public int GetInstanceID()
		{
			return m_InstanceId;
		}

		private static bool IsNull(Object o)
		{
			return ReferenceEquals(o, null) || o.m_Destroyed;
		}

		public static bool operator ==(Object a, Object b)
		{
			bool lANull = IsNull(a);
			bool lBNull = IsNull(b);
			if (lANull || lBNull)
			{
				return lANull && lBNull;
			}
			return ReferenceEquals(a, b);
		}

		public static bool operator !=(Object a, Object b)
		{
			return !(a == b);
		}

		public static implicit operator bool(Object o)
		{
			return !IsNull(o);
		}

		public override string ToString()
		{
			return string.Format("{0} ({1})", name, GetType().FullName);
		}

		internal virtual void MarkAsset()
		{
			m_IsAsset = true;
		}

		internal virtual Object CloneObject()
		{
			Object lCopy = (Object)MemberwiseClone();
			lCopy.m_InstanceId = s_NextInstanceId++;
			lCopy.m_IsAsset = false;
			s_Live.Add(lCopy);
			return lCopy;
		}

		public static T Instantiate<T>(T original) where T : Object
		{
			return (T)Instantiate((Object)original);
		}

		public static Object Instantiate(Object original)
		{
			if (original == null)
			{
				throw new ArgumentException("The Object you want to instantiate is null.");
			}
			// Only GameObjects get a deep copy here. A Component or ScriptableObject is copied
			// field by field on its own; a copied component keeps its original GameObject and
			// joins no component list. Unity instead copies the component's whole GameObject and
			// returns the matching component.
			Object lCopy = original.CloneObject();
			lCopy.name = original.name + "(Clone)";
			GameObject lGameObject = lCopy as GameObject;
			if (lGameObject != null)
			{
				lGameObject.AwakeIfActive();
			}
			return lCopy;
		}

		/// <summary>
		/// Deferred: the object goes at the end of the frame being played (or of the next one).
		/// </summary>
		public static void Destroy(Object obj, float t = 0f)
		{
			// The delay t is ignored here, so the object waits only for the end of the frame;
			// Unity waits t seconds first.
			if (!IsNull(obj) && !s_PendingDestroy.Contains(obj))
			{
				s_PendingDestroy.Add(obj);
			}
		}

		public static void DestroyImmediate(Object obj, bool allowDestroyingAssets = false)
		{
			// Assets are destroyed here whatever allowDestroyingAssets says, whereas Unity refuses
			// to destroy an asset unless it is true.
			if (!IsNull(obj))
			{
				obj.DestroyNow();
			}
		}

		internal virtual void DestroyNow()
		{
			m_Destroyed = true;
			s_Live.Remove(this);
		}

		public static T FindObjectOfType<T>() where T : Object
		{
			return FindObjectsOfType<T>().FirstOrDefault();
		}

		/// <summary>
		/// Active scene objects only: no assets, nothing inactive.
		/// </summary>
		public static T[] FindObjectsOfType<T>() where T : Object
		{
			List<T> lFound = new List<T>();
			foreach (Object lObject in s_Live.ToArray())
			{
				T lTyped = lObject as T;
				if (lTyped == null || lObject.m_IsAsset)
				{
					continue;
				}
				GameObject lOwner = lObject as GameObject ?? (lObject is Component ? ((Component)lObject).gameObject : null);
				if (lOwner != null && !lOwner.activeInHierarchy)
				{
					continue;
				}
				lFound.Add(lTyped);
			}
			return lFound.ToArray();
		}
	}

	public sealed class GameObject : Object
	{
		internal readonly List<Component> m_Components = new List<Component>();
		private bool m_ActiveSelf = true;
		private Transform m_Transform;

		public GameObject(string name)
		{
			this.name = name;
			m_Transform = new Transform();
			m_Transform.m_GameObject = this;
			m_Components.Add(m_Transform);
		}

		public Transform transform { get { return m_Transform; } }
		public GameObject gameObject { get { return this; } }
		public bool activeSelf { get { return m_ActiveSelf; } }

		public bool activeInHierarchy
		{
			get
			{
				return m_ActiveSelf && (m_Transform.parent == null || m_Transform.parent.gameObject.activeInHierarchy);
			}
		}

		public void SetActive(bool value)
		{
			m_ActiveSelf = value;
			// Only Awake is sent here, on this call and from AddComponent. Unity also sends
			// OnEnable or OnDisable when a behaviour becomes active or inactive.
			AwakeIfActive();
		}

		/// <summary>
		/// Awake runs once, when a behaviour first finds itself active in the hierarchy.
		/// </summary>
		internal void AwakeIfActive()
		{
			if (m_IsAsset || !activeInHierarchy)
			{
				return;
			}
			foreach (Component lComponent in m_Components.ToArray())
			{
				MonoBehaviour lBehaviour = lComponent as MonoBehaviour;
				if (lBehaviour != null && !lBehaviour.m_Awoken)
				{
					lBehaviour.m_Awoken = true;
					lBehaviour.CallMessage("Awake");
				}
			}
			foreach (Transform lChild in m_Transform.m_Children.ToArray())
			{
				lChild.gameObject.AwakeIfActive();
			}
		}

		public T AddComponent<T>() where T : Component
		{
			return (T)AddComponent(typeof(T));
		}

		public Component AddComponent(Type componentType)
		{
			Component lComponent = (Component)Activator.CreateInstance(componentType);
			lComponent.m_GameObject = this;
			lComponent.m_IsAsset = m_IsAsset;
			m_Components.Add(lComponent);
			AwakeIfActive();
			return lComponent;
		}

		public T GetComponent<T>() where T : Component
		{
			return (T)GetComponent(typeof(T));
		}

		public Component GetComponent(Type type)
		{
			return m_Components.FirstOrDefault(c => type.IsInstanceOfType(c));
		}

		internal override void MarkAsset()
		{
			base.MarkAsset();
			foreach (Component lComponent in m_Components)
			{
				lComponent.MarkAsset();
			}
			foreach (Transform lChild in m_Transform.m_Children)
			{
				lChild.gameObject.MarkAsset();
			}
		}

		/// <summary>
		/// Copies the object with its components (field by field) and its children.
		/// </summary>
		internal override Object CloneObject()
		{
			GameObject lCopy = new GameObject(name);
			lCopy.m_ActiveSelf = m_ActiveSelf;
			lCopy.m_Transform.localPosition = m_Transform.localPosition;
			lCopy.m_Transform.localRotation = m_Transform.localRotation;
			lCopy.m_Transform.localScale = m_Transform.localScale;
			foreach (Component lComponent in m_Components)
			{
				if (lComponent is Transform)
				{
					continue;
				}
				// This is a member-wise copy: list, array and class fields stay shared with the
				// original, and references into the copied hierarchy are not redirected. Unity's
				// Instantiate copies serialized data and remaps references within the copied
				// object.
				Component lCopyComponent = (Component)lComponent.CloneObject();
				lCopyComponent.m_GameObject = lCopy;
				lCopy.m_Components.Add(lCopyComponent);
			}
			foreach (Transform lChild in m_Transform.m_Children)
			{
				GameObject lChildCopy = (GameObject)lChild.gameObject.CloneObject();
				lChildCopy.transform.parent = lCopy.transform;
			}
			return lCopy;
		}

		internal override void DestroyNow()
		{
			foreach (Transform lChild in m_Transform.m_Children.ToArray())
			{
				lChild.gameObject.DestroyNow();
			}
			foreach (Component lComponent in m_Components.ToArray())
			{
				lComponent.DestroyNow();
			}
			m_Transform.parent = null;
			base.DestroyNow();
		}
	}

	public class Component : Object
	{
		internal GameObject m_GameObject;

		public GameObject gameObject { get { return m_GameObject; } }
		public Transform transform { get { return m_GameObject.transform; } }

		public override string name
		{
			get { return m_GameObject != null ? m_GameObject.name : null; }
			set { if (m_GameObject != null) m_GameObject.name = value; }
		}

		public T GetComponent<T>() where T : Component
		{
			return m_GameObject.GetComponent<T>();
		}

		internal override void DestroyNow()
		{
			if (m_GameObject != null)
			{
				m_GameObject.m_Components.Remove(this);
			}
			base.DestroyNow();
		}
	}

	public class Transform : Component
	{
		internal readonly List<Transform> m_Children = new List<Transform>();
		private Transform m_Parent;

		public Vector3 localPosition = Vector3.zero;
		public Quaternion localRotation = Quaternion.identity;
		public Vector3 localScale = Vector3.one;

		public Transform parent
		{
			get { return m_Parent; }
			set
			{
				if (m_Parent != null)
				{
					m_Parent.m_Children.Remove(this);
				}
				// Local position, rotation and scale are kept, so the world position moves.
				// Unity's parent setter keeps the world position and adjusts the local values
				// instead.
				m_Parent = value;
				if (value != null)
				{
					value.m_Children.Add(this);
				}
			}
		}

		public Vector3 position
		{
			get { return m_Parent == null ? localPosition : m_Parent.TransformPoint(localPosition); }
		}

		/// <summary>
		/// A point in this transform's space, in world space: scaled, turned and moved up the chain.
		/// </summary>
		private Vector3 TransformPoint(Vector3 lPoint)
		{
			Vector3 lInParent = localPosition + localRotation * Vector3.Scale(localScale, lPoint);
			return m_Parent == null ? lInParent : m_Parent.TransformPoint(lInParent);
		}

		public Quaternion rotation
		{
			get { return m_Parent == null ? localRotation : m_Parent.rotation * localRotation; }
		}

		public int childCount { get { return m_Children.Count; } }

		public Transform GetChild(int index)
		{
			return m_Children[index];
		}

		/// <summary>
		/// Finds a descendant by a path of child names such as "a/b".
		/// </summary>
		public Transform Find(string n)
		{
			Transform lCurrent = this;
			foreach (string lPart in n.Split('/'))
			{
				lCurrent = lCurrent.m_Children.FirstOrDefault(c => c.name == lPart);
				if (lCurrent == null)
				{
					return null;
				}
			}
			return lCurrent;
		}
	}

	public class Behaviour : Component
	{
		/// <summary>
		/// A plain field here, so changing it sends no OnEnable or OnDisable as Unity's enabled
		/// property does.
		/// </summary>
		public bool enabled = true;
	}

	public sealed class Coroutine
	{
		internal readonly Stack<IEnumerator> m_Stack = new Stack<IEnumerator>();
		internal object m_WaitingOn;

		public bool IsDone { get { return m_Stack.Count == 0; } }

		/// <summary>
		/// Runs the routine until it waits: a null yield waits a frame, a Coroutine or an
		/// AsyncOperation waits until done, an inner IEnumerator runs first.
		/// </summary>
		internal void Step()
		{
			if (m_WaitingOn != null && !IsFinished(m_WaitingOn))
			{
				return;
			}
			m_WaitingOn = null;
			while (m_Stack.Count > 0)
			{
				IEnumerator lTop = m_Stack.Peek();
				if (!lTop.MoveNext())
				{
					m_Stack.Pop();
					continue;
				}
				object lCurrent = lTop.Current;
				if (lCurrent is IEnumerator)
				{
					m_Stack.Push((IEnumerator)lCurrent);
					continue;
				}
				if (lCurrent is Coroutine || lCurrent is AsyncOperation)
				{
					if (!IsFinished(lCurrent))
					{
						m_WaitingOn = lCurrent;
						return;
					}
					continue;
				}
				return;
			}
		}

		private static bool IsFinished(object lWait)
		{
			Coroutine lCoroutine = lWait as Coroutine;
			return lCoroutine != null ? lCoroutine.IsDone : ((AsyncOperation)lWait).isDone;
		}
	}

	public class MonoBehaviour : Behaviour
	{
		private static readonly Dictionary<string, MethodInfo> s_Messages = new Dictionary<string, MethodInfo>();

		internal bool m_Awoken;
		internal bool m_Started;
		internal List<Coroutine> m_Coroutines = new List<Coroutine>();

		public Coroutine StartCoroutine(IEnumerator routine)
		{
			Coroutine lCoroutine = new Coroutine();
			lCoroutine.m_Stack.Push(routine);
			m_Coroutines.Add(lCoroutine);
			lCoroutine.Step();
			return lCoroutine;
		}

		internal void StepCoroutines()
		{
			foreach (Coroutine lCoroutine in m_Coroutines.ToArray())
			{
				lCoroutine.Step();
			}
			m_Coroutines.RemoveAll(c => c.IsDone);
		}

		/// <summary>
		/// Calls a message method (Awake, Start, Update, ...) by name, private ones included, as
		/// the engine does.
		/// </summary>
		internal void CallMessage(string lName)
		{
			Type lType = GetType();
			string lKey = lType.AssemblyQualifiedName + ":" + lName;
			MethodInfo lMethod;
			if (!s_Messages.TryGetValue(lKey, out lMethod))
			{
				for (Type lSearch = lType; lSearch != null && lMethod == null; lSearch = lSearch.BaseType)
				{
					lMethod = lSearch.GetMethod(lName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
				}
				s_Messages[lKey] = lMethod;
			}
			if (lMethod != null)
			{
				try
				{
					lMethod.Invoke(this, null);
				}
				catch (TargetInvocationException e)
				{
					System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
				}
			}
		}

		internal override Object CloneObject()
		{
			MonoBehaviour lCopy = (MonoBehaviour)base.CloneObject();
			lCopy.m_Awoken = false;
			lCopy.m_Started = false;
			lCopy.m_Coroutines = new List<Coroutine>();
			return lCopy;
		}

		internal override void DestroyNow()
		{
			if (m_Awoken && !m_Destroyed)
			{
				CallMessage("OnDestroy");
			}
			m_Coroutines.Clear();
			base.DestroyNow();
		}
	}

	public class ScriptableObject : Object
	{
		public static T CreateInstance<T>() where T : ScriptableObject
		{
			return (T)CreateInstance(typeof(T));
		}

		/// <summary>
		/// As in Unity, serializable class fields are never left null.
		/// </summary>
		public static ScriptableObject CreateInstance(Type type)
		{
			// No Awake or OnEnable is sent to the new object here, unlike Unity's CreateInstance.
			ScriptableObject lObject = (ScriptableObject)Activator.CreateInstance(type);
			JsonUtility.FillNullSerializables(lObject, 0);
			return lObject;
		}
	}
}
