using System;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace ResourceMan
{
	/// <summary>
	/// A Context is an object that defines the context from which requests for resources are made.
	/// </summary>
	[Serializable]
	[DefaultMemberAttribute("Item")]
	public class Context : ISerializationCallbackReceiver {

		[SerializeField]
		string toString;
		/// <summary>
		/// Not serialized; rebuilt from toString after each load.
		/// </summary>
		int toStringHash;
		public void OnAfterDeserialize() {
			CreateHashes();
		}
		public void OnBeforeSerialize() {}

		private void CreateHashes() {
			toStringHash = toString.GetHashCode();
		}

		public override string ToString()
		{
			return toString;
		}

		public override bool Equals(object obj) {
			if (obj == null) {
				return false;
			}
			Context other = obj as Context;
			if (other == null) {
				return false;
			}
			// Comparing cached hashes first rejects most mismatches cheaply; the name comparison
			// settles hash collisions.
			return toStringHash == other.toStringHash && toString == other.toString;
		}

		public override int GetHashCode() {
			return toStringHash;
		}
	}
}
