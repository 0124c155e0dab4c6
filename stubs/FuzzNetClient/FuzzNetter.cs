// Replacement for the FuzzNet client library's connection side. The game server is not rebuilt:
// FuzzNetter is a plain in-process stand-in that keeps the server's copy of each cloud document
// (version, content, revision) and a server type. Its stand-in-only members let a host play
// another device's upload, refuse old clients, or be unreachable.
using System.Collections.Generic;

namespace FuzzNetClient
{
	public class FuzzNetError
	{
		public string message;

		public FuzzNetError(string lMessage)
		{
			message = lMessage;
		}
	}

	/// <summary>
	/// The server refused this client's version; the user has to update.
	/// </summary>
	public class IncompatibleClientError : FuzzNetError
	{
		public IncompatibleClientError(string lMessage) : base(lMessage)
		{
		}
	}

	public class FuzzNetterManager
	{
		public static FuzzNetterManager Instance { get; private set; } = new FuzzNetterManager();

		private FuzzNetter m_FuzzNetter = new FuzzNetter();

		public string ServerType { get { return m_FuzzNetter.ServerType; } }

		public FuzzNetter GetFuzzNetter()
		{
			return m_FuzzNetter;
		}

		/// <summary>
		/// Stand-in: a new, empty server.
		/// </summary>
		public static void Reset()
		{
			Instance = new FuzzNetterManager();
		}
	}

	/// <summary>
	/// Stand-in for the server: documents by name.
	/// </summary>
	public class FuzzNetter
	{
		public class StoredDocument
		{
			public int Version;
			public int Revision;
			public Dictionary<string, object> Content;
		}

		private readonly Dictionary<string, StoredDocument> m_Documents = new Dictionary<string, StoredDocument>();

		/// <summary>
		/// Stand-in settings: which server this is, whether it answers, the oldest document
		/// version it still serves a client for.
		/// </summary>
		public string ServerType = "Local";
		public bool Reachable = true;
		public int MinimumClientVersion = 0;

		/// <summary>
		/// A copy of the server's document, or null when it has none.
		/// </summary>
		public StoredDocument Download(string lName)
		{
			StoredDocument lStored;
			if (!m_Documents.TryGetValue(lName, out lStored))
			{
				return null;
			}
			return new StoredDocument { Version = lStored.Version, Revision = lStored.Revision, Content = new Dictionary<string, object>(lStored.Content) };
		}

		/// <summary>
		/// Replaces the server's document and returns its new revision.
		/// </summary>
		public int Upload(string lName, int lVersion, Dictionary<string, object> lContent)
		{
			StoredDocument lStored = Download(lName);
			int lRevision = lStored == null ? 1 : lStored.Revision + 1;
			m_Documents[lName] = new StoredDocument { Version = lVersion, Revision = lRevision, Content = new Dictionary<string, object>(lContent) };
			return lRevision;
		}

		/// <summary>
		/// Stand-in: another device writes these values into the server's document.
		/// </summary>
		public void UploadFromOtherDevice(string lName, int lVersion, Dictionary<string, object> lValues)
		{
			StoredDocument lStored = Download(lName);
			Dictionary<string, object> lContent = lStored == null ? new Dictionary<string, object>() : lStored.Content;
			foreach (KeyValuePair<string, object> lValue in lValues)
			{
				lContent[lValue.Key] = lValue.Value;
			}
			Upload(lName, lVersion, lContent);
		}
	}
}
