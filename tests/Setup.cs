using System;
using System.IO;
using UnityEngine;
using Xunit;

// The stand-in engine is one process-wide state, as Unity is: tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
	/// <summary>
	/// Each test starts on a fresh stand-in engine with its own data folder.
	/// </summary>
	public abstract class EngineTest : IDisposable
	{
		protected readonly string m_Folder;

		protected EngineTest()
		{
			StandIn.Reset();
			m_Folder = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(m_Folder);
			Application.persistentDataPath = m_Folder;
		}

		public void Dispose()
		{
			StandIn.Reset();
			Directory.Delete(m_Folder, true);
		}
	}
}
