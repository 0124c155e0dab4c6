// Replacement for the FuzzNet client library's cloud documents, written from UserBase's calls: a
// local document cached through a StorageAdaptor and synchronised with the (stand-in) server.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.Json;

namespace FuzzNetClient.CloudDocument.Core
{
	public class CloudDocument
	{
		public int Version;
		public int Revision;
		public Dictionary<string, object> Content;

		public CloudDocument(int lVersion, int lRevision, Dictionary<string, object> lContent)
		{
			Version = lVersion;
			Revision = lRevision;
			Content = new Dictionary<string, object>(lContent);
		}
	}
}

namespace FuzzNetClient.CloudDocument.CloudDocumentManager
{
	public class CloudDocumentManager
	{
		/// <summary>
		/// Where the manager caches its local document between runs.
		/// </summary>
		public abstract class StorageAdaptor
		{
			protected abstract string GetString(string lName);
			protected abstract void SetString(string lName, string lValue);
			protected abstract void Save();

			internal string Read(string lName)
			{
				return GetString(lName);
			}

			internal void Write(string lName, string lValue)
			{
				SetString(lName, lValue);
				Save();
			}
		}

		private class Cache
		{
			public int Revision { get; set; }
			public Dictionary<string, string[]> Content { get; set; }
			public List<string> Changed { get; set; }
		}

		public event Action<CloudDocument.Core.CloudDocument, CloudDocument.Core.CloudDocument, Action<CloudDocument.Core.CloudDocument>> OnConflictOccurred;
		public event Action<int, Dictionary<string, object>, Action<Dictionary<string, object>>> OnDataRequiresUpgrade;
		public event Action<bool> OnSynchronisationComplete;
		public event Action<FuzzNetError> OnSynchronisationError;
		public event Action<Action> OnSynchronisationPaused;

		private readonly string m_Name;
		private readonly int m_Version;
		private readonly FuzzNetter m_FuzzNetter;
		private readonly StorageAdaptor m_Storage;
		private Dictionary<string, object> m_Content = new Dictionary<string, object>();
		private HashSet<string> m_Changed = new HashSet<string>();
		private int m_Revision;

		/// <summary>
		/// Reads back the document that an earlier manager cached under the same name.
		/// </summary>
		public CloudDocumentManager(string lName, int lVersion, FuzzNetter lFuzzNetter, StorageAdaptor lStorage)
		{
			m_Name = lName;
			m_Version = lVersion;
			m_FuzzNetter = lFuzzNetter;
			m_Storage = lStorage;
			string lCached = m_Storage.Read(CacheKey);
			if (!string.IsNullOrEmpty(lCached))
			{
				Cache lCache = JsonSerializer.Deserialize<Cache>(lCached);
				m_Revision = lCache.Revision;
				m_Content = lCache.Content.ToDictionary(p => p.Key, p => Convert.ChangeType(p.Value[1], (TypeCode)Enum.Parse(typeof(TypeCode), p.Value[0]), CultureInfo.InvariantCulture));
				m_Changed = new HashSet<string>(lCache.Changed);
			}
		}

		private string CacheKey { get { return "CloudDocument." + m_Name; } }

		private void Store()
		{
			Cache lCache = new Cache
			{
				Revision = m_Revision,
				Content = m_Content.ToDictionary(p => p.Key, p => new[] { Type.GetTypeCode(p.Value.GetType()).ToString(), Convert.ToString(p.Value, CultureInfo.InvariantCulture) }),
				Changed = m_Changed.ToList()
			};
			m_Storage.Write(CacheKey, JsonSerializer.Serialize(lCache));
		}

		public void Set(string lKey, object lValue)
		{
			m_Content[lKey] = lValue;
			m_Changed.Add(lKey);
			Store();
		}

		public bool TryGet(string lKey, out object lValue)
		{
			return m_Content.TryGetValue(lKey, out lValue);
		}

		public string[] ListAllCloudKeys()
		{
			return m_Content.Keys.ToArray();
		}

		/// <summary>
		/// Uploads local changes when the server holds nothing new; otherwise pauses (when
		/// pausable), then upgrades, resolves a conflict or takes the server's document.
		/// onFinished gets whether the sync ran to its end.
		/// </summary>
		public void Synchronise(bool lPausable, Action<bool> lOnFinished)
		{
			FuzzNetError lError = null;
			if (!m_FuzzNetter.Reachable)
			{
				lError = new FuzzNetError("Server " + m_FuzzNetter.ServerType + " can't be reached");
			}
			else if (m_Version < m_FuzzNetter.MinimumClientVersion)
			{
				lError = new IncompatibleClientError("Server needs document version " + m_FuzzNetter.MinimumClientVersion + " or newer, client has " + m_Version);
			}
			if (lError != null)
			{
				Raise(OnSynchronisationError, lError);
				Finish(lOnFinished, false);
				return;
			}

			FuzzNetter.StoredDocument lRemote = m_FuzzNetter.Download(m_Name);
			if (lRemote == null || lRemote.Revision == m_Revision)
			{
				Upload();
				Raise(OnSynchronisationComplete, false);
				Finish(lOnFinished, true);
				return;
			}

			Action lResume = () => ApplyRemote(lRemote, lOnFinished);
			if (lPausable && OnSynchronisationPaused != null)
			{
				OnSynchronisationPaused(lResume);
			}
			else
			{
				lResume();
			}
		}

		private void ApplyRemote(FuzzNetter.StoredDocument lRemote, Action<bool> lOnFinished)
		{
			bool lUpgraded = false;
			if (lRemote.Version != m_Version)
			{
				if (OnDataRequiresUpgrade != null)
				{
					OnDataRequiresUpgrade(lRemote.Version, new Dictionary<string, object>(lRemote.Content), lStored =>
					{
						lRemote.Content = new Dictionary<string, object>(lStored);
						lRemote.Version = m_Version;
						lUpgraded = true;
					});
				}
				if (!lUpgraded)
				{
					// An older document left without its upgrade ends the sync unchanged; the next
					// sync downloads it again. A newer one waits for the player to update the app.
					if (lRemote.Version < m_Version)
					{
						Raise(OnSynchronisationComplete, false);
					}
					Finish(lOnFinished, false);
					return;
				}
			}

			object lRemoteValue;
			bool lConflict = m_Changed.Any(k => !lRemote.Content.TryGetValue(k, out lRemoteValue) || !lRemoteValue.Equals(m_Content[k]));
			if (lConflict && OnConflictOccurred != null)
			{
				CloudDocument.Core.CloudDocument lLocal = new CloudDocument.Core.CloudDocument(m_Version, m_Revision, m_Content);
				CloudDocument.Core.CloudDocument lServer = new CloudDocument.Core.CloudDocument(lRemote.Version, lRemote.Revision, lRemote.Content);
				OnConflictOccurred(lLocal, lServer, lAccepted =>
				{
					if (lAccepted == lServer)
					{
						TakeRemote(lRemote, lUpgraded);
						Raise(OnSynchronisationComplete, true);
					}
					else
					{
						m_Revision = lRemote.Revision;
						Upload();
						Raise(OnSynchronisationComplete, false);
					}
					Finish(lOnFinished, true);
				});
				return;
			}

			TakeRemote(lRemote, lUpgraded);
			Raise(OnSynchronisationComplete, true);
			Finish(lOnFinished, true);
		}

		/// <summary>
		/// The server's content becomes the local one; an upgraded document goes back up at once.
		/// </summary>
		private void TakeRemote(FuzzNetter.StoredDocument lRemote, bool lUpload)
		{
			m_Content = new Dictionary<string, object>(lRemote.Content);
			m_Revision = lRemote.Revision;
			m_Changed = lUpload ? new HashSet<string>(m_Content.Keys) : new HashSet<string>();
			Upload();
			Store();
		}

		private void Upload()
		{
			if (m_Changed.Count > 0 || m_Revision == 0)
			{
				m_Revision = m_FuzzNetter.Upload(m_Name, m_Version, m_Content);
				m_Changed.Clear();
				Store();
			}
		}

		private static void Raise<TArg>(Action<TArg> lEvent, TArg lArg)
		{
			if (lEvent != null)
			{
				lEvent(lArg);
			}
		}

		private static void Finish(Action<bool> lOnFinished, bool lRan)
		{
			if (lOnFinished != null)
			{
				lOnFinished(lRan);
			}
		}
	}
}
