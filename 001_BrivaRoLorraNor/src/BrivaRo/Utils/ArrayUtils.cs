using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace BrivaRo.Utils
{
	public static class ArrayUtils
	{
		/// <summary>
		/// Casts each element; an element of another type throws InvalidCastException.
		/// </summary>
		public static T[] ConvertArray<T>(object[] lSource)
		{
			T[] lResult = new T[lSource.Length];
			for (int i = 0; i < lSource.Length; i++)
			{
				lResult[i] = (T)lSource[i];
			}
			return lResult;
		}
	}

	public static class DictionaryUtils
	{
		/// <summary>
		/// The value under lKey cast to T, or lDefault when the key is missing.
		/// </summary>
		public static T GetValueOrDefault<T>(this Dictionary<string, object> lDictionary, string lKey, T lDefault)
		{
			object lValue;
			if (lDictionary.TryGetValue(lKey, out lValue))
			{
				return (T)lValue;
			}
			return lDefault;
		}

		/// <summary>
		/// The object's public fields as a tree that a JSON writer takes: each object becomes a
		/// Dictionary, each array or list a List, strings and primitives stay as they are.
		/// </summary>
		public static Dictionary<string, object> ToDictionary(this object lObject)
		{
			Dictionary<string, object> lResult = new Dictionary<string, object>();
			foreach (FieldInfo lField in lObject.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
			{
				lResult[lField.Name] = ToTree(lField.GetValue(lObject));
			}
			return lResult;
		}

		private static object ToTree(object lValue)
		{
			if (lValue == null || lValue is string || lValue.GetType().IsPrimitive || lValue is Enum)
			{
				return lValue;
			}
			IEnumerable lEnumerable = lValue as IEnumerable;
			if (lEnumerable != null)
			{
				List<object> lList = new List<object>();
				foreach (object lItem in lEnumerable)
				{
					lList.Add(ToTree(lItem));
				}
				return lList;
			}
			return lValue.ToDictionary();
		}
	}
}
