using System;
using System.Collections.Generic;
using UnityEngine;
using BrivaRo;
using FuzzNetClient;
using FuzzNetClient.CloudDocument;
using FuzzNetClient.CloudDocument.CloudDocumentManager;
using FuzzNetClient.CloudDocument.Core;

namespace SyteNix
{
	/// <summary>
	/// Pairs a player pref key with the one value type that may be stored under it.
	/// </summary>
	public class CloudPref
	{
		public string m_Key;
		public Type m_DataType;

		public override string ToString()
		{
			return "{"+m_Key +":"+ m_DataType.Name + "}";
		}
	}

	public abstract class UserBase<T >: SingletonMonoBehaviour <T> where T : UserBase<T>
	{
		//local save flag to avoid ridiculous number of playerprefs saves - save once per frame if something changed
		private bool m_LocalSavePending = false;

		//Cloud save flag to avoid ridiculous number of cloud calls - if there are multiple local saves, coalesce them into just one cloud save
		private bool m_CloudSavePending  = false;

		private IPlayerPrefsAdaptor m_PlayerPrefsAdaptor;

		private ILogHandler m_Logger ;

		private  List<CloudPref> m_ValidateCloudKeys = null;

		[SerializeField]
		private eCloudActionRequired m_CloudActionRequired;

		private List<CloudPref> m_InternalValidateCloudKeys = new List<CloudPref>()
		{
			new CloudPref(){m_Key="User.PreviousServer" , m_DataType = typeof(string)}
		};

		private float lastSyncTime = 0;

		private CloudDocumentManager m_CloudDocumentManager = null;
		Action m_ResumeSynchronisationFunc = null;

		public class CloudStorageAdapter: CloudDocumentManager.StorageAdaptor
		{
			public IPlayerPrefsAdaptor m_PlayerPrefsAdaptor;

			public CloudStorageAdapter(IPlayerPrefsAdaptor  playerPrefsAdaptor)
			{
				this.m_PlayerPrefsAdaptor = playerPrefsAdaptor;
			}
			protected override string GetString (string lName)
			{
				return m_PlayerPrefsAdaptor.GetString(lName, "");
			}

			protected override void SetString (string lName, string lValue)
			{
				this.m_PlayerPrefsAdaptor.SetString(lName, lValue);
			}

			protected override void Save ()
			{
				this.m_PlayerPrefsAdaptor.Save();
			}
		}

		#region abstract functions

		protected abstract void OnLoadedNewLocalDataStructureVersion (int lPreviousVersion);
		protected abstract void OnLoadedFreshInstall ();



		protected abstract bool IsSavingEnabled();
		protected abstract int LocalDataStructureVersion { get; }

		public abstract int CloudDataStructureVersion { get; }
		public abstract float CloudSyncPeriod{ get; }

		#region CloudDocumentCallbacks

		/// <summary>
		/// Called when the userbase has completed reading the data recieved from the cloud,
		/// and then processing/applying it to the local onscreen elements/ playerprefs.</summary>
		protected abstract void Cloud_OnDataDownloaded();

		/// <summary>
        /// Called when a conflict is detected. The provided document adaptor can be copy of local file or remote with
		/// additional meta data added such as created date. Implementors are expected to prompt the user
		/// and let them decide which action they wish to take.</summary>
		/// <param name="local">The local document, which would get saved to local disk</param>
        /// <param name="remote">The remote document which has been fetched</param>
        protected abstract void Cloud_OnConflictOccurred(CloudDocument local, CloudDocument remote, Action<CloudDocument> acceptState);

        /// <summary>
        /// Called when the client is too old for the cloud data, either because the server reported an incompatible client
        /// or because the cloud data has a newer version than this client knows. Implementors are expected to inform the user
        /// that an update is required.</summary>
		protected abstract void Cloud_OnClientUpgradeRequired();

        /// <summary>
        /// Called when the <see cref="CloudDocument">CloudDocument's Version</see> is less than the <see cref="IDocumentUpgraderFactory.LatestVersion"/>.
        /// This means that the client attempting to fetch the document knows of a newer Schema Version than that which
        /// the remote document provides. The client has the ability to perform manual migration of the data to bring the
        /// document's content into the correct structure. In order to save the updated document,
        /// <see cref="ISynchronisationStrategy.StoreUpgradedDocument"/> must be called otherwise the local cached document will
        /// not apply and the action will need to be performed
        /// again on next synch.</summary>
        protected abstract void Cloud_OnDataRequiresUpgrade(int savedVersion, Dictionary <string , object> content  , Action <Dictionary <string, object>  > storeUpgradedDocument);

		#endregion

        protected abstract void Cloud_OnSynchronisationError(FuzzNetError error);

		#endregion
		/// <summary>
		/// Validation is on only when Initialise was given a key list, even an empty one.
		/// </summary>
		public bool CloudKeyValidationEnabled{
			get
			{
				return this.m_ValidateCloudKeys!=null;
			}
		}

		public bool ServerTypeHasChanged{get; private set;}
		protected void Initialise(ILogHandler lLogger, IPlayerPrefsAdaptor lPlayerPrefsAdaptor ,  List<CloudPref>  lValidateCloudKeys = null)
		{
			this.m_Logger = lLogger;
			this.m_PlayerPrefsAdaptor = lPlayerPrefsAdaptor;

			//build list of valid cloud playerprefs for rigorous validation
			if (lValidateCloudKeys != null)
			{
				// When validation is on, the internal keys are always added first. A caller key
				// with the same name as an internal key is then rejected as a duplicate and only
				// logs a warning.
				this.m_ValidateCloudKeys = new List<CloudPref>();
				for (int i = 0; i < this.m_InternalValidateCloudKeys.Count; i++)
				{
					AddCloudKeyValidation(m_InternalValidateCloudKeys[i]);
				}
				for (int i = 0; i < lValidateCloudKeys.Count; i++)
				{
					AddCloudKeyValidation(lValidateCloudKeys[i]);
				}
			}
			else
			{
				this.m_ValidateCloudKeys = null; 
			}
				

			this.ServerTypeHasChanged = false;
			string lLastServer ;
			// This check must come before the cloud manager is created. The manager's storage
			// adapter reads and writes through the same player prefs, so anything it cached for
			// the old server is wiped too.
			if (GetSetting("User.PreviousServer", out lLastServer))
			{
				if (lLastServer != FuzzNetterManager.Instance.ServerType)
				{
					//In theory  should not need server type checks here when cloud document resabstraction is complete
					Debug.Log("Detected server change! Deleted local data. Saved Data is from:"+lLastServer + " But client is currently pointing to :"+ FuzzNetterManager.Instance.ServerType);
					// Every stored pref is wiped, including "AccountVersion", so the version check
					// below then reports a fresh install. The new server type is written back a
					// few lines later.
					lPlayerPrefsAdaptor.DeleteAll();

					this.ServerTypeHasChanged = true;
				}
			}

			//create connection to CDM
			this.InitialiseCloud(CreateCloudDocumentManager());

			//Always attempt to download latest cloud on game launch.
			this.CloudSyncForce(null);

			//Save current server for next time
			SetSettingCloud("User.PreviousServer", FuzzNetterManager.Instance.ServerType);

			//Load our data
			int lSavedVersion = 0;
			if (GetSetting("AccountVersion", out lSavedVersion))
			{
				if (lSavedVersion != LocalDataStructureVersion)
					OnLoadedNewLocalDataStructureVersion(lSavedVersion);
			}
			else
			{
				OnLoadedFreshInstall();
			}


			// The version is written locally only. SaveFromCloud skips "AccountVersion", so a
			// download never overwrites it, and the local upgrade detection stays tied to this
			// device.
			SetSetting("AccountVersion", LocalDataStructureVersion);

			//save playerprefs upgrades with a forced save
			TrySaveChanges(true);
		}


		public void AddCloudKeyValidation(CloudPref lSanityCloudKey)
		{
			if (this.CloudKeyValidationEnabled)
			{
				// Keys are matched by name only; the type of a rejected duplicate is not compared.
				// When validation is off, this call does nothing.
				if (this.m_ValidateCloudKeys.FindIndex(lPref=>lPref.m_Key == lSanityCloudKey.m_Key) == -1)
				{
					this.m_ValidateCloudKeys.Add(lSanityCloudKey);
				}
				else
				{
					 Debug.LogWarning("[User] Did not expect duplicate key:"+lSanityCloudKey.m_Key);
				}
			}
		}
		#region Unity Lifecycle functions
		/// <summary>
		/// This is empty but virtual, so subclasses can extend it without hiding the base method.
		/// </summary>
		public virtual void Start()
		{
		}
		public virtual void LateUpdate()
		{
			// Runs once per frame after updates, so all setting changes in a frame share one local
			// save and one cloud sync check.
			TrySaveChanges(false);
		}

		#endregion

		/// <summary>
		/// Check if the playerprefs are different from the latest local copy of the cloud document. GetInt etc will return 
		/// the local playerprefs value, which may be different from what the cloud document the remote, or even local document desires.</summary>
		/// <returns>true, if key in cloud document was compared against playerprefs(which may have been saved to)</returns>
		/// <param name="lKey">Key.</param>
		public bool IsKeyInCloudDocument(string lKey)
		{
			if (this.m_CloudDocumentManager != null)
			{
				// Only keys held by the cloud document are matched, and the comparison is exact
				// and case-sensitive. With no manager the answer is false.
				string[] cloudKeys = this.m_CloudDocumentManager.ListAllCloudKeys();
				foreach(string key in cloudKeys)
				{
					if (key.Equals(lKey))
					{
						return true;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Trys the save changes. if <paramref name="lForce"/> is true, the call does not check if <c>IsSavingEnabled()</c> is true. </summary>
		/// <param name="lForce"></param>
		public virtual void TrySaveChanges(bool lForce )
		{
			// Local saves are coalesced: the flag is cleared only when a save actually happens.
			// While saving is disabled, changes stay pending.
			if(this.m_LocalSavePending)
			{
				if (lForce || IsSavingEnabled())
				{
					this.m_LocalSavePending = false;
					this.m_PlayerPrefsAdaptor.Save();
				}
			}
			if (lForce || IsSavingEnabled())
			{
				TryCloudSync();
			}

		}



		public void DeleteKey(string lKey)
		{
			this.m_LocalSavePending = true;
			this.m_PlayerPrefsAdaptor.DeleteKey(lKey);
			if (this.m_ValidateCloudKeys != null)
			{
				if (this.m_ValidateCloudKeys.FindIndex(x=>x.m_Key == lKey) != -1)
				{
					LogError("NotImplemented! TODO delete cloud data. Waiting on issue: ARN-1213 Add delete function to cloud data");
				}
			}
		}

		public void DeleteKeyAll()
		{
			this.m_LocalSavePending = true;
			this.m_PlayerPrefsAdaptor.DeleteAll();
			LogError("NotImplemented! TODO delete cloud data. Waiting on issue: ARN-1213 Add delete function to cloud data");
		}
		public bool HasKey(string lKey)
		{
			return m_PlayerPrefsAdaptor.HasKey(lKey);
		}
		#region GetSetting wrappers

		public bool GetSetting(string lKey, out int lValue)
		{
			if (m_PlayerPrefsAdaptor.HasKey(lKey))
			{
				lValue = m_PlayerPrefsAdaptor.GetInt(lKey);
				return true;
			}

			lValue = 0;
			return false;
			
		}

		public bool GetSetting(string lKey, out string lValue)
		{
			if (m_PlayerPrefsAdaptor.HasKey(lKey))
			{
				lValue = m_PlayerPrefsAdaptor.GetString(lKey);
				return true;
			}
			
			lValue = "";
			return false;
		}

		public bool GetSetting(string lKey, out float lValue)
		{
			if (m_PlayerPrefsAdaptor.HasKey(lKey))
			{
				lValue = m_PlayerPrefsAdaptor.GetFloat(lKey);
				return true;
			}
			
			lValue = 0;
			return false;
		}

		public bool GetSetting(string lKey, out double lValue)
		{
			if (m_PlayerPrefsAdaptor.HasKey(lKey))
			{
				// The value is read as a float, so a double stored by SetSetting(double) comes
				// back limited to float precision.
				lValue = m_PlayerPrefsAdaptor.GetFloat(lKey);
				return true;
			}
			
			lValue = 0;
			return false;
		}

		public bool GetSetting(string lKey, out bool lValue)
		{
			if (m_PlayerPrefsAdaptor.HasKey(lKey))
			{
				lValue = m_PlayerPrefsAdaptor.GetBool(lKey);
				return true;
			}
			
			lValue = false;
			return false;
		}

		public bool GetSetting(string lKey, out long lValue)
		{
			if (m_PlayerPrefsAdaptor.HasKey(lKey))
			{
				lValue = m_PlayerPrefsAdaptor.GetLong(lKey);
				return true;
			}
			
			// A missing long key gives -1, while the other overloads give 0, false or "".
			lValue = -1;
			return false;
		}
		#endregion

		#region SetSettingWrappers
		public void SetSetting(string lKey, string lValue)
		{
            CloudPrefSanity(lKey, lValue.GetType(), false);

			m_LocalSavePending = true;
			m_PlayerPrefsAdaptor.SetString(lKey,lValue);

        }
		public void SetSetting(string lKey , int lValue)
		{
			CloudPrefSanity(lKey, lValue.GetType(), false);

			m_LocalSavePending = true;
			m_PlayerPrefsAdaptor.SetInt(lKey,lValue);
		}

		public void SetSetting(string lKey , float lValue)
		{
			CloudPrefSanity(lKey, lValue.GetType(), false);

			m_LocalSavePending = true;
			m_PlayerPrefsAdaptor.SetFloat(lKey,lValue);
		}

		public void SetSetting(string lKey , double lValue)
		{
			CloudPrefSanity(lKey, lValue.GetType(), false);

			m_LocalSavePending = true;
			m_PlayerPrefsAdaptor.SetDouble(lKey,lValue);
		}

		public void SetSetting(string lKey , bool lValue)
		{
			CloudPrefSanity(lKey, lValue.GetType(), false);

			m_LocalSavePending = true;
			m_PlayerPrefsAdaptor.SetBool(lKey,lValue);
		}

		public void SetSetting(string lKey , long lValue)
		{
			CloudPrefSanity(lKey, lValue.GetType(), false);

			m_LocalSavePending = true;
			m_PlayerPrefsAdaptor.SetLong(lKey,lValue);
		}

		public void SetSetting(string lKey, object lValue)
		{
			//switch is not valid for 'type' pattern matching
			if (lValue is int)
			{
				SetSetting(lKey, (int)lValue);
			}
			else if (lValue is bool)
			{
				SetSetting(lKey, (bool)lValue);
			}
			else if (lValue is string)
			{
				SetSetting(lKey, (string)lValue);
			}
			else if (lValue is float)
			{
				SetSetting(lKey, (float)lValue);
			}
			else if (lValue is double)
			{
				SetSetting(lKey, (double)lValue);
			}
			else if (lValue is long)
			{
				SetSetting(lKey, (long)lValue);
			}
			else
			{
				LogError("[UserBase] Unsupported type for SetSetting(object overload): " + lValue.GetType().ToString());
			}
		}
		#endregion

		#region SetSettingCloud Wrappers

		public void SetSettingCloud(string lKey, string lValue)
		{
			m_LocalSavePending = true;
			m_PlayerPrefsAdaptor.SetString(lKey,lValue);
			this.SetCloudDocumentValue(lKey, lValue);
		}

		public void SetSettingCloud(string lKey , int lValue)
		{
			m_LocalSavePending = true;
			m_PlayerPrefsAdaptor.SetInt(lKey,lValue);
			this.SetCloudDocumentValue(lKey, lValue);
		}


		public void SetSettingCloud(string lKey , float lValue)
		{
			m_LocalSavePending = true;
			m_PlayerPrefsAdaptor.SetFloat(lKey,lValue);
			this.SetCloudDocumentValue(lKey, lValue);
		}


		public void SetSettingCloud(string lKey , bool lValue)
		{
			m_LocalSavePending = true;
			m_PlayerPrefsAdaptor.SetBool(lKey,lValue);
			this.SetCloudDocumentValue(lKey, lValue);
		}

		public void SetSettingCloud(string lKey , long lValue)
		{
			m_LocalSavePending = true;
			m_PlayerPrefsAdaptor.SetLong(lKey,lValue);
			this.SetCloudDocumentValue(lKey, lValue);

		}

		public void SetSettingCloud(string lKey , object lValue)
		{
			// SetSetting is called here, not CloudPrefSanity, so with validation on a registered
			// cloud key logs a "non-cloud function" error from this overload. The typed
			// SetSettingCloud overloads skip that check.
			SetSetting(lKey, lValue) ;
			this.SetCloudDocumentValue(lKey, lValue);
		}

		protected void SetCloudDocumentValue(string lKey , object lValue)
		{
			CloudPrefSanity(lKey, lValue.GetType(), true);

			if (this.m_CloudDocumentManager != null)
			{
				// These two states mean a download is being applied. Any write now would be
				// replaced when SaveFromCloud copies the downloaded values over, so the write is
				// dropped with an error.
				if(this.CloudActionRequired == eCloudActionRequired.ProcessingDownloadedData || this.CloudActionRequired == eCloudActionRequired.DownloadedDataReady)
				{
					Debug.LogError("Did not expect to do any cloud writes during state: "+this.CloudActionRequired +" as the changes will be overwritten when processing finishes! Ignoring Key:"+ lKey + " Value:" +lValue );
				}
				else if (!this.m_CloudDocumentManager.TryGet(lKey, out object lCloud) || !lCloud.Equals(lValue))
				{
					// Setting this flag makes the next TryCloudSync call CloudSync right away
					// instead of waiting for the period to run out.
					this.m_CloudSavePending = true;//save once per frame - don't spam remote save/remote calls
					this.m_CloudDocumentManager.Set(lKey, lValue);
				}
			}
		}
		/// <summary>
		/// Only int, string, bool and long keys are pushed. Keys missing from player prefs are
		/// skipped. Any other declared type, including float, only logs an error.
		/// </summary>
		protected void ForceSettingCloud(List<CloudPref> lCloudKeys)
		{
			int lInt = 0;
			string lString = "";
			long lLong = 0;
			bool lBool = false;
			for (int i = 0 ; i < lCloudKeys.Count ; i++)
			{
				if (lCloudKeys[i].m_DataType == typeof(int))//is int
				{
					if(GetSetting(lCloudKeys[i].m_Key, out lInt))
						SetCloudDocumentValue(lCloudKeys[i].m_Key, lInt);
				}
				else if (lCloudKeys[i].m_DataType == typeof(string))//is string
				{
					if(GetSetting(lCloudKeys[i].m_Key, out lString))
						SetCloudDocumentValue(lCloudKeys[i].m_Key, lString);
				}
				else if (lCloudKeys[i].m_DataType == typeof(bool))//is bool
				{
					if(GetSetting(lCloudKeys[i].m_Key, out lBool))
						SetCloudDocumentValue(lCloudKeys[i].m_Key, lBool);
				}
				else if (lCloudKeys[i].m_DataType == typeof(long))//is long
				{
					if(GetSetting(lCloudKeys[i].m_Key, out lLong))
						SetCloudDocumentValue(lCloudKeys[i].m_Key, lLong);
				}
				else
				{
					LogError(String.Format("ForceSettingCloud Unexpected type of cloud key:{0} of type:{1}" , lCloudKeys[i].m_Key ,lCloudKeys[i].m_DataType));
				}
			}
		}


		#endregion

		public int IncrementSetting(string lKey , int lValue)
		{
			int lAmount = 0 ;

			// A missing key counts as 0, so the first increment stores lValue itself.
			GetSetting(lKey, out lAmount);
			lAmount+= lValue;
			SetSetting(lKey , lAmount);
			return lAmount;
		}

		public int DecrementSetting(string lKey , int lValue)
		{
			int lAmount = 0 ;
			GetSetting(lKey, out lAmount);

			lAmount-= lValue;
			// The stored value is never driven below zero. When it would be, nothing is written
			// and -1 is returned, so a caller can't tell -1 apart from a refused decrement. For
			// example, 3 minus 5 returns -1 and leaves 3.
			if(lAmount >= 0)
			{
				SetSetting(lKey , lAmount);
				return lAmount;
			}
			return -1;
		}

		public virtual int IncrementSettingCloud(string lKey , int lValue)
		{
			int lAmount = 0 ;
			
			GetSetting(lKey, out lAmount);
			lAmount+= lValue;
			SetSettingCloud(lKey , lAmount);
			return lAmount;
		}

		public virtual int DecrementSettingCloud(string lKey , int lValue)
		{
			int lAmount = 0 ;
			GetSetting(lKey, out lAmount);
			lAmount-= lValue;
			if(lAmount >= 0)
			{
				SetSettingCloud(lKey , lAmount);
				return lAmount;
			}

			return -1;

		}

		/// <summary>
		/// This needs to keep the format 'RGBA(R,G,B,A)' so should match output of <see cref="UnityEngine.Color32.ToString()"/>.</summary>
		/// <returns>The to string.</returns>
		/// <param name="lColor">L color.</param>
		public string ColorToString(Color lColor)
		{
			return ((Color32)lColor).ToString();
		}

		public Color StringToColor(string lString)
		{
			// "RGBA(" and ")" are stripped, spaces are removed, and the rest is split on commas.
			// Input with fewer than three numbers throws.
			string[] numbers = lString.Replace("RGBA(","").Replace(")","").Replace(" ","").Split(',');
			
			Color32 lColor  = Color.white;
			lColor.r = (byte)int.Parse(numbers[0]);
			lColor.g = (byte)int.Parse(numbers[1]);
			lColor.b = (byte)int.Parse(numbers[2]);
			// Alpha is always forced to 255, so a stored alpha is ignored.
			lColor.a = 255;
			return lColor;
		}


		/// <summary>
		/// The setter logs only real transitions, so assigning the same state leaves no log line.
		/// </summary>
		public eCloudActionRequired CloudActionRequired
		{
			get
			{
				return this.m_CloudActionRequired;
			}
			private set
			{
				if (this.m_CloudActionRequired != value)
				{
					this.Log("CloudActionRequired changing: "+this.m_CloudActionRequired+ " -> " + value);
					this.m_CloudActionRequired = value;
				}
			}
		}

		#region Cloud Document

		public CloudDocumentManager CreateCloudDocumentManager()
        {
			return new CloudDocumentManager("UserBase", CloudDataStructureVersion, FuzzNetterManager.Instance.GetFuzzNetter() , new CloudStorageAdapter(this.m_PlayerPrefsAdaptor));
        }

		/// <summary>
		/// Initialises the cloud with the given CloudDocumentManager. See <see cref="CreateCloudDocumentManager"/></summary>
		/// <param name="lCloudDocumentManager">Cloud document manager.</param>
		public void InitialiseCloud(CloudDocumentManager lCloudDocumentManager )
		{
			// Any previous manager is unhooked first, so its events stop reaching this object and
			// handlers are never attached twice.
			this.DeinitialiseCloud();
			this.m_CloudDocumentManager = lCloudDocumentManager;
			this.m_CloudDocumentManager.OnConflictOccurred += Cloud_OnConflictOccurredInternal;
			this.m_CloudDocumentManager.OnDataRequiresUpgrade += Cloud_OnDataRequiresUpgradeInternal;
			this.m_CloudDocumentManager.OnSynchronisationComplete += Cloud_OnSynchronisationCompleteInternal;
			this.m_CloudDocumentManager.OnSynchronisationError += Cloud_OnSynchronisationErrorInternal;
			this.m_CloudDocumentManager.OnSynchronisationPaused += Cloud_OnSynchronisationPaused;
			lastSyncTime = 0;
			this.Log("CloudDocumentManager initialised with hash ID:" +m_CloudDocumentManager.GetHashCode());
			this.CloudActionRequired = eCloudActionRequired.None;
		}

		public void DeinitialiseCloud()
		{
			Log("De-initialising cloud");
			if(this.m_CloudDocumentManager != null)
			{
				this.m_CloudDocumentManager.OnConflictOccurred -= Cloud_OnConflictOccurredInternal;
				this.m_CloudDocumentManager.OnDataRequiresUpgrade -= Cloud_OnDataRequiresUpgradeInternal;
				this.m_CloudDocumentManager.OnSynchronisationComplete -= Cloud_OnSynchronisationCompleteInternal;
				this.m_CloudDocumentManager.OnSynchronisationError -= Cloud_OnSynchronisationErrorInternal;
				this.m_CloudDocumentManager.OnSynchronisationPaused -= Cloud_OnSynchronisationPaused;
				this.m_CloudDocumentManager = null;
			}
			this.CloudActionRequired = eCloudActionRequired.None;
			m_ResumeSynchronisationFunc = null;
		}


		private bool SaveFromCloud()
		{
			if(this.m_CloudDocumentManager != null)
			{
				string [] keys = this.m_CloudDocumentManager.ListAllCloudKeys();
				// If the document has no keys, nothing is written and false is returned.
				// ApplyDownloadedData still goes on to reset the state and raise
				// Cloud_OnDataDownloaded.
				if(keys != null && keys.Length > 0)
				{
					this.Log("Cloud data downloaded and saved locally");

					// Validation is switched off while downloaded values are copied in. SetSetting
					// would otherwise log "non-cloud function for cloud key" for every registered
					// cloud key. The list is put back afterwards; an exception thrown in the loop
					// would leave validation off.
					List<CloudPref> tempKeyStorage = this.m_ValidateCloudKeys ;
					this.m_ValidateCloudKeys = null;//we are internally trusting cloud manager to get the types right already, as these will have been validated when the saving to cloud doc
					for (int i =0 ; i < keys.Length ; i++)
					{
						if (keys[i] == "AccountVersion")
						{
							continue;//We do should not overwrite our system info which has enabled data upgrade detection
						}

						if(this.m_CloudDocumentManager.TryGet(keys[i] , out object value))
						{
							// This goes through the object overload, which writes only to player
							// prefs. Writing back to the cloud document here would be refused
							// anyway, because the state is DownloadedDataReady.
							SetSetting(keys[i] , value);
						}
						else
						{
							LogError("This should never happen. Missing Key:"+keys[i]);
						}
					}
					this.m_ValidateCloudKeys = tempKeyStorage;

					return true;
				}
			}
			return false;
		}
		public virtual void  TryCloudSync()
		{
			if (lastSyncTime == 0)
				lastSyncTime = -this.CloudSyncPeriod + 5;//seed initial attempt to come quickly after Initialisation!

			if( this.m_CloudDocumentManager != null)
			{
				//sync every X seconds
				//sync NOW if data has changed!
				if( this.m_CloudSavePending || Time.realtimeSinceStartup - lastSyncTime > CloudSyncPeriod )
				{
					CloudSync(null);
				}
			}
		}

		public void CloudSyncForce(Action <bool> lSyncFinishedCallback = null)
		{
			CloudSync(lSyncFinishedCallback);
		}

		private void CloudSync(Action <bool> lSyncFinishedCallback)
		{
			if(this.m_CloudDocumentManager != null)
			{
				lastSyncTime = Time.realtimeSinceStartup;
				// While any cloud action is outstanding, the sync is refused and the callback gets
				// false, so only one sync runs at a time. lastSyncTime is still updated, so the
				// periodic retry waits a full period.
				if (this.CloudActionRequired != eCloudActionRequired.None)
				{
					if (lSyncFinishedCallback != null)
					{
						lSyncFinishedCallback(false);
					}
					return;
				}

				Log("Cloud syncing...");
				m_CloudDocumentManager.Synchronise(true, lSyncFinishedCallback);

				// The pending flag is cleared right after the request is sent, not when it
				// completes. Writes made while the sync is in flight set it again.
				m_CloudSavePending = false;
			}
			else
			{
				Log("Cloud syncing skipped as cloud document is null");
				if (lSyncFinishedCallback != null)
				{
					lSyncFinishedCallback(false);
				}
			}
		}


		/// <summary>
		/// The manager hands over a resume action. It is held until ProcessDownloadedData runs, so
		/// the game chooses when downloaded data starts being processed.
		/// </summary>
		private void Cloud_OnSynchronisationPaused(Action lResumeSynchronisation)
		{
			AssertLog(this.CloudActionRequired == eCloudActionRequired.None , "Expected CloudActionRequired to be None on Cloud_OnSynchronisationPaused call. Are there outstanding sync calls? There should only be one sync running at a time.");

			AssertLog(m_ResumeSynchronisationFunc == null ,"Expected previous m_ResumeSynchronisationFunc to have been used and cleared");
			Log("Sync Paused");
			CloudActionRequired = eCloudActionRequired.ProcessDownloadedDataPending;
			m_ResumeSynchronisationFunc = lResumeSynchronisation;
		}
		public void ProcessDownloadedData()
		{
			AssertLog(this.CloudActionRequired == eCloudActionRequired.ProcessDownloadedDataPending , "ProcessDownloadedData() expected CloudActionRequired to be ProcessDownloadedDataPending");

			AssertLog(m_ResumeSynchronisationFunc != null ,"Expected previous m_ResumeSynchronisationFunc to have been used and cleared");
			
			Log("ProcessDownloadedData on frame: "+ Time.frameCount);
			if(m_ResumeSynchronisationFunc != null)
			{
				CloudActionRequired = eCloudActionRequired.ProcessingDownloadedData;
				// The state must be ProcessingDownloadedData before resuming. Conflict and
				// completion callbacks fired during the resume check for exactly this state.
				m_ResumeSynchronisationFunc();
				m_ResumeSynchronisationFunc = null;
			}
		}

		/// <summary>
		/// Hook for <see cref="CloudDocument.Core.ISynchronisationPausableStrategy.SynchronisationComplete"/></summary>
		/// <param name="hasChanges">If set to <c>true</c> has remote data.</param>
		private void Cloud_OnSynchronisationCompleteInternal(bool hasChanges)
		{
			Log("Sync completed on frame: "+ Time.frameCount);
			// With changes, the downloaded data waits in DownloadedDataReady until
			// ApplyDownloadedData is called. Without changes while processing, the sync ends back
			// at None.
			if (hasChanges)
			{
				AssertLog(CloudActionRequired == eCloudActionRequired.ProcessingDownloadedData , "Expected CloudActionRequired to be None on Cloud_OnSynchronisationPaused call. Are there outstanding sync calls? There should only be one sync running at a time.");
				CloudActionRequired = eCloudActionRequired.DownloadedDataReady;
			}
			else
			{
				if (CloudActionRequired == eCloudActionRequired.ProcessingDownloadedData)
				{
					Log("Assuming there was a Conflict, and it has been resolved with local data so nothing more to do apply");
					CloudActionRequired = eCloudActionRequired.None;
				}
				else
				{
					AssertLog(CloudActionRequired == eCloudActionRequired.None || CloudActionRequired == eCloudActionRequired.DownloadedDataReady,"Was not expecting a sync complete call to come through when cloudActionRequired is set. Ignoring SyncComplete call. Current CloudActionRequired: "+ CloudActionRequired);
				}
			}
		}

		/// <summary>
		/// Applies the downloaded data. The state should already be update to reflect new data to be aware of... So wire UI up to the state events
		/// in order for them to be in sync.
		/// </summary>
		public void ApplyDownloadedData()
		{
			AssertLog(this.CloudActionRequired == eCloudActionRequired.DownloadedDataReady || this.CloudActionRequired == eCloudActionRequired.None , "Expected state to be eCloudActionRequired.DownloadedDataReady or None but it was: "+this.CloudActionRequired);
			Log("ApplyDownloadedData()");
			SaveFromCloud();

			// SaveFromCloud does not change the state, so this switch sees the same state that was
			// asserted above.
			switch(this.CloudActionRequired)
			{
				case eCloudActionRequired.None://Cloud save only
				case eCloudActionRequired.DownloadedDataReady://A download from cloud
					this.CloudActionRequired = eCloudActionRequired.None;
					break;
				case eCloudActionRequired.ProcessDownloadedDataPending:
				case eCloudActionRequired.ProcessingDownloadedData:
				case eCloudActionRequired.NotifyClientUpdateRequired:
				case eCloudActionRequired.ConflictResolution:
					UnityEngine.Debug.LogError("Expected "+ this.CloudActionRequired+ " to be handled before calling this. Multiple sync requests been sent? or received out of order?");
					break;
					
			}
			Cloud_OnDataDownloaded();
		}

		/// <summary>
		/// Hook for <see cref="FuzzNetClient.CloudDocument.Core.ISynchronisationStrategy.ConflictOccurred"/> </summary>
        private void Cloud_OnConflictOccurredInternal ( CloudDocument local, CloudDocument remote, Action<CloudDocument> acceptState)
		{
			AssertLog(this.CloudActionRequired == eCloudActionRequired.ProcessingDownloadedData , "Did not expect to be calling cloud syncs while CloudActionRequired!= ProcessingDownloadedData. CloudActionRequired: "+this.CloudActionRequired);
			Log("Cloud_OnConflictOccurredInternal on frame: "+Time.frameCount);
            // The wrapper returns the state to ProcessingDownloadedData before handing the chosen
            // document on. The completion callback that follows then finds the state it expects.
            Action<CloudDocument> aAcceptState = (document) =>
            {
                Log("Cloud_OnConflictOccurredInternal Accepting state");
                AssertLog(this.CloudActionRequired == eCloudActionRequired.ConflictResolution, "Expected CloudActionRequired state to be ConflictResolution");
                CloudActionRequired = eCloudActionRequired.ProcessingDownloadedData;
                acceptState(document);
            };
            CloudActionRequired = eCloudActionRequired.ConflictResolution;
            Cloud_OnConflictOccurred(local , remote  ,aAcceptState);
		}

		/// <summary>
		/// Hook for <see cref="FuzzNetClient.CloudDocument.Core.ISynchronisationStrategy.DataRequiresUpgrade"/> </summary>
		private void Cloud_OnDataRequiresUpgradeInternal (int savedVersion, Dictionary<string, object> content, Action<Dictionary<string, object>> storeUpgradedDocument)
        {
			Log("Cloud_OnDataRequiresUpgradeInternal()");
			// An equal or newer client version means the subclass can migrate the content. An
			// older client version means the data comes from a newer app, so the user is told to
			// update instead.
			if (this.CloudDataStructureVersion >= savedVersion)
			{
				Cloud_OnDataRequiresUpgrade(savedVersion, content, storeUpgradedDocument);
			}
			else
			{
				//e.g Another client has updated and we are detecting the difference as there's no functional difference to the player
				//Ideally the old client should gracefully handle unknown data and pass it through - as a best practice.

				Log("*Local* cloud data has newer version than client - has an older version of the app been installed over the top of a newer one?");
				// The state stays at NotifyClientUpdateRequired, which blocks all further syncs
				// until Cloud_OnRequireUpdateNotified resets it.
				CloudActionRequired = eCloudActionRequired.NotifyClientUpdateRequired;
				Cloud_OnClientUpgradeRequired();
			}
		}

		protected void Cloud_OnRequireUpdateNotified()
		{
			AssertLog(this.CloudActionRequired == eCloudActionRequired.NotifyClientUpdateRequired , "Expected CloudActionRequired state to be NotifyUpdate ");

			Log("Cloud_OnRequireUpdateNotified()");
			this.CloudActionRequired = eCloudActionRequired.None;
		}

		protected void Cloud_OnSynchronisationErrorInternal(FuzzNetError error)
        {
             //Middle man for <seealso cref="FuzzNetClient.CloudDocument.CloudDocumentManager.OnSynchronisationError"/>
			//Exists for
			//1. per-class  circumspection/filtering .

			if (error is IncompatibleClientError)//new version exists, inform user to update
            {
				Log("eCloudActionRequired.NotifyClientUpdateRequired()");
				CloudActionRequired = eCloudActionRequired.NotifyClientUpdateRequired;
				Cloud_OnClientUpgradeRequired();
			}
			else
			{
				LogError("Cloud synchronization error type:" + error.GetType().Name + " message: " + error.message);
				//Subclass can decide to implement specific filtering of error conditions...
				Cloud_OnSynchronisationError(error);
			}
		}
		#endregion

		#region Validation

		public void CloudPrefSanity(string lKey , Type lType  , bool lExpectCloud)
		{
			if (this.m_ValidateCloudKeys != null)
			{
				bool foundCloudKey = false;
				for (int i =0 ; i < m_ValidateCloudKeys.Count;i++)
				{
					if (m_ValidateCloudKeys[i].m_Key == lKey)
					{
						if (m_ValidateCloudKeys[i].m_DataType != lType)
						{
							LogError(String.Format("CloudPrefSanity Type Does not match. Key: {0} Expected Type: {1} Found type: {2}" , lKey , m_ValidateCloudKeys[i].m_DataType.Name, lType.Name ));
							return;
						}

						foundCloudKey = true;
						break;
					}
				}

				// Unregistered keys are allowed with the non-cloud setters. They are reported only
				// when a cloud setter is used for them.
				if (lExpectCloud && !foundCloudKey)
				{
					LogError("CloudPrefSanity using cloud function for non-cloud key: " + lKey);
				}
				else if (!lExpectCloud && foundCloudKey)
				{
					LogError("CloudPrefSanity using non-cloud function for cloud key: " + lKey);
				}
			}

		}

		#endregion
		#region logger

		/// <summary>
		/// All log helpers prefix "[User]". Before Initialise sets the logger, they log a fixed
		/// error and drop the message itself.
		/// </summary>
		protected void AssertLog(bool lCondition, string lMsg)
		{
			if (!lCondition)
			{
			    lMsg = "[User] " + lMsg;
				if (m_Logger == null)
				{
					Debug.LogError("[User] Expected UserBase.Initialise() to have been called from SubClass's awake function.");
				}
				else
				{
					m_Logger.LogFormat(LogType.Assert, this.gameObject, "{0}", lMsg);
				}
			}
		}

		protected void Log(string lMsg)
		{
			lMsg = "[User] " + lMsg;
			if (m_Logger == null)
			{
				Debug.LogError("[User] Expected UserBase.Initialise() to have been called from SubClass's awake function.");
			}
			else
			{
				m_Logger.LogFormat(LogType.Log, this.gameObject, "{0}", lMsg);
			}
		}

		protected void LogWarning(string lMsg)
		{
			lMsg = "[User] " + lMsg;
			if (m_Logger == null)
			{
				Debug.LogError("[User] Expected UserBase.Initialise() to have been called from SubClass's awake function.");
			}
			else
			{
				m_Logger.LogFormat(LogType.Warning, this.gameObject, "{0}", lMsg);
			}
		}
		protected void LogError(string lMsg)
		{
			lMsg =  "[User] " + lMsg;
			if (m_Logger == null)
			{
				Debug.LogError("[User] Expected UserBase.Initialise() to have been called from SubClass's awake function.");
			}
			else
			{
				m_Logger.LogFormat(LogType.Error, this.gameObject, "{0}", lMsg);
			}
		}
		#endregion
	}
}
