using UnityEngine;

namespace BrivaRo
{
	/// <summary>
	/// One live instance per type: registered in its Awake, else found in the scene, else created
	/// on a new GameObject.
	/// </summary>
	public abstract class SingletonMonoBehaviour<T> : MonoBehaviour where T : MonoBehaviour
	{
		private static T s_Instance;

		public static T Instance
		{
			get
			{
				if (s_Instance == null)
				{
					s_Instance = FindObjectOfType<T>();
					if (s_Instance == null)
					{
						s_Instance = new GameObject(typeof(T).Name).AddComponent<T>();
					}
				}
				return s_Instance;
			}
		}

		protected virtual void Awake()
		{
			s_Instance = this as T;
		}
	}
}
