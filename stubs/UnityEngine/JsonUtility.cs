// Stand-in for Unity's JsonUtility, with Unity's rules: public fields and [SerializeField] private
// ones, [NonSerialized] skipped, nested [Serializable] classes, arrays and List<T>, no properties or
// dictionaries, [FormerlySerializedAs] names read too, ISerializationCallbackReceiver called on
// every object that has it, and serializable class fields never left null after a load.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Nodes;
using UnityEngine.Serialization;

namespace UnityEngine
{
	public static class JsonUtility
	{
		private const int kMaxDepth = 10;
		private static readonly Type[] s_EngineBases = { typeof(Object), typeof(Component), typeof(Behaviour), typeof(MonoBehaviour), typeof(ScriptableObject), typeof(GameObject), typeof(Transform) };

		public static string ToJson(object obj)
		{
			return ToJson(obj, false);
		}

		public static string ToJson(object obj, bool prettyPrint)
		{
			if (obj == null)
			{
				return "";
			}
			return WriteObject(obj, 0).ToJsonString(new JsonSerializerOptions { WriteIndented = prettyPrint });
		}

		public static T FromJson<T>(string json)
		{
			return (T)FromJson(json, typeof(T));
		}

		public static object FromJson(string json, Type type)
		{
			if (typeof(Object).IsAssignableFrom(type))
			{
				throw new ArgumentException("Cannot deserialize JSON to new instances of type '" + type.Name + ".'");
			}
			object lObject = Activator.CreateInstance(type, true);
			FromJsonOverwrite(json, lObject);
			return lObject;
		}

		public static void FromJsonOverwrite(string json, object objectToOverwrite)
		{
			if (string.IsNullOrEmpty(json))
			{
				return;
			}
			JsonObject lNode = JsonNode.Parse(json) as JsonObject;
			if (lNode == null)
			{
				throw new ArgumentException("JSON must represent an object type.");
			}
			ReadInto(lNode, objectToOverwrite, 0);
		}

		private static IEnumerable<FieldInfo> SerializedFields(Type lType)
		{
			List<Type> lChain = new List<Type>();
			for (Type lSearch = lType; lSearch != null && lSearch != typeof(object) && !s_EngineBases.Contains(lSearch); lSearch = lSearch.BaseType)
			{
				lChain.Insert(0, lSearch);
			}
			foreach (Type lDeclaring in lChain)
			{
				foreach (FieldInfo lField in lDeclaring.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					bool lMarked = lField.IsPublic || lField.IsDefined(typeof(SerializeField), false);
					if (lMarked && !lField.IsNotSerialized && !lField.IsInitOnly && IsSerializable(lField.FieldType))
					{
						yield return lField;
					}
				}
			}
		}

		private static Type ElementType(Type lType)
		{
			if (lType.IsArray)
			{
				return lType.GetElementType();
			}
			if (lType.IsGenericType && lType.GetGenericTypeDefinition() == typeof(List<>))
			{
				return lType.GetGenericArguments()[0];
			}
			return null;
		}

		private static bool IsSerializable(Type lType)
		{
			Type lElement = ElementType(lType);
			if (lElement != null)
			{
				return ElementType(lElement) == null && IsSerializable(lElement);
			}
			if (lType.IsPrimitive || lType.IsEnum || lType == typeof(string))
			{
				return true;
			}
			return IsSerializableClass(lType);
		}

		private static bool IsSerializableClass(Type lType)
		{
			return lType.IsSerializable && !lType.IsAbstract && !typeof(Object).IsAssignableFrom(lType) && !typeof(IDictionary).IsAssignableFrom(lType) && lType != typeof(string) && !lType.IsPrimitive && !lType.IsEnum && !lType.IsGenericType;
		}

		private static void ReadInto(JsonObject lNode, object lTarget, int lDepth)
		{
			foreach (FieldInfo lField in SerializedFields(lTarget.GetType()))
			{
				JsonNode lValue;
				bool lFound = lNode.TryGetPropertyValue(lField.Name, out lValue);
				foreach (FormerlySerializedAsAttribute lOld in lField.GetCustomAttributes<FormerlySerializedAsAttribute>())
				{
					if (!lFound)
					{
						lFound = lNode.TryGetPropertyValue(lOld.oldName, out lValue);
					}
				}
				if (lFound)
				{
					lField.SetValue(lTarget, ReadValue(lValue, lField.FieldType, lField.GetValue(lTarget), lDepth + 1));
				}
			}
			FillNullSerializables(lTarget, lDepth);
			ISerializationCallbackReceiver lReceiver = lTarget as ISerializationCallbackReceiver;
			if (lReceiver != null)
			{
				lReceiver.OnAfterDeserialize();
			}
		}

		private static object ReadValue(JsonNode lNode, Type lType, object lExisting, int lDepth)
		{
			Type lElement = ElementType(lType);
			if (lElement != null)
			{
				JsonArray lArray = lNode as JsonArray;
				IList lList = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(lElement));
				if (lArray != null)
				{
					foreach (JsonNode lItem in lArray)
					{
						lList.Add(ReadValue(lItem, lElement, null, lDepth + 1));
					}
				}
				if (!lType.IsArray)
				{
					return lList;
				}
				Array lResult = Array.CreateInstance(lElement, lList.Count);
				lList.CopyTo(lResult, 0);
				return lResult;
			}
			if (lType == typeof(string))
			{
				return lNode == null ? "" : lNode.ToString();
			}
			if (lType == typeof(bool))
			{
				return lNode != null && lNode.GetValue<bool>();
			}
			if (lType.IsPrimitive || lType.IsEnum)
			{
				decimal lNumber = lNode == null ? 0m : decimal.Parse(lNode.ToJsonString(), NumberStyles.Float, CultureInfo.InvariantCulture);
				return lType.IsEnum ? Enum.ToObject(lType, (long)lNumber) : Convert.ChangeType(lNumber, lType, CultureInfo.InvariantCulture);
			}
			object lObject = lExisting ?? Activator.CreateInstance(lType, true);
			if (lDepth <= kMaxDepth)
			{
				ReadInto(lNode as JsonObject ?? new JsonObject(), lObject, lDepth);
			}
			return lObject;
		}

		/// <summary>
		/// Gives every null serializable class, array or list field a new empty value, as Unity's
		/// serializer does.
		/// </summary>
		internal static void FillNullSerializables(object lTarget, int lDepth)
		{
			foreach (FieldInfo lField in SerializedFields(lTarget.GetType()))
			{
				if (lField.GetValue(lTarget) != null || lField.FieldType.IsValueType || lField.FieldType == typeof(string) || lDepth > kMaxDepth)
				{
					continue;
				}
				if (ElementType(lField.FieldType) != null)
				{
					lField.SetValue(lTarget, ReadValue(new JsonArray(), lField.FieldType, null, lDepth + 1));
				}
				else
				{
					lField.SetValue(lTarget, ReadValue(new JsonObject(), lField.FieldType, null, lDepth + 1));
				}
			}
		}

		private static JsonObject WriteObject(object lObject, int lDepth)
		{
			ISerializationCallbackReceiver lReceiver = lObject as ISerializationCallbackReceiver;
			if (lReceiver != null)
			{
				lReceiver.OnBeforeSerialize();
			}
			JsonObject lNode = new JsonObject();
			foreach (FieldInfo lField in SerializedFields(lObject.GetType()))
			{
				lNode[lField.Name] = WriteValue(lField.GetValue(lObject), lField.FieldType, lDepth + 1);
			}
			return lNode;
		}

		private static JsonNode WriteValue(object lValue, Type lType, int lDepth)
		{
			if (ElementType(lType) != null)
			{
				JsonArray lArray = new JsonArray();
				if (lValue != null)
				{
					foreach (object lItem in (IEnumerable)lValue)
					{
						lArray.Add(WriteValue(lItem, ElementType(lType), lDepth + 1));
					}
				}
				return lArray;
			}
			if (lType == typeof(string))
			{
				return JsonValue.Create((string)lValue ?? "");
			}
			if (lType.IsEnum)
			{
				return JsonValue.Create(Convert.ToInt64(lValue));
			}
			if (lType.IsPrimitive)
			{
				return JsonNode.Parse(JsonSerializer.Serialize(lValue, lType));
			}
			if (lValue == null || lDepth > kMaxDepth)
			{
				return new JsonObject();
			}
			return WriteObject(lValue, lDepth);
		}
	}
}
