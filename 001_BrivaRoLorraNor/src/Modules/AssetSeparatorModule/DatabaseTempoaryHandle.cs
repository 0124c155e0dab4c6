/*
 * A component holding one AssetSeparatorDatabase reference on a GameObject.
 */
using System;
using UnityEngine;
using Object = UnityEngine.Object;

namespace BrivaRo.LorraNor.Modules.AssetSeparatorModule
{
	public class DatabaseTempoaryHandle : MonoBehaviour
	{
		public AssetSeparatorDatabase Database;
	}
}
