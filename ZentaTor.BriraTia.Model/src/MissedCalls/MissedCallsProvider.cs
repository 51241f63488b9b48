using System;
using System.Collections.Generic;
using System.Linq;
using ZentaTor.BriraTia.Conf;
using System.Xml;
using System.Xml.Serialization;
using System.IO;
using System.Diagnostics;
using ZentaTor.BriraTia.Model.Contacts;
using ZentaTor.BriraTia.Utils.Collections;
using ZentaTor.BriraTia.Utils.EventArgs;
using ZentaTor.BriraTia.LogUtils;
using System.Collections;
using System.Windows.Threading;

namespace ZentaTor.BriraTia.Model.MissedCalls
{
	/// <summary>
	/// Event arguments that consist of additional parameters that can be sent while missing calls
	/// </summary>
	public class MissedCallEventArgs : EventArgs
	{
		/// <summary>
		/// Backing parameter
		/// </summary>
		private string _remoteNumber;
		/// <summary>
		/// parameter that gets and sets 
		/// </summary>
		public string RemoteNumber
		{
			get { return _remoteNumber; }
			set { _remoteNumber = value; }
		}

		/// <summary>
		/// Backing parameter
		/// </summary>
		private string _remoteName;
		/// <summary>
		/// Parameter that gets and sets 
		/// </summary>
		public string RemoteName
		{
			get { return _remoteName; }
			set { _remoteName = value; }
		}

		/// <summary>
		/// Constructor to set the additional parameters. 
		/// </summary>
		/// <param name="ARemoteNumber"></param>
		/// <param name="ARemoteName"></param>
		public MissedCallEventArgs(string ARemoteNumber, string ARemoteName)
		{
			_remoteNumber = ARemoteNumber;
			_remoteName = ARemoteName;
		}
	}

    /// <summary>
    /// Holds the missed-call list newest first, keeps each item's ParentProvider in step with
    /// membership, and keeps the list in a cache file with a .bak copy.
    /// </summary>
    public class MissedCallsProvider : IMissedCallsProvider
    {
	    private MonitorableList<IMissedCall> _MissedCalls;
		ICollection<IMissedCall> IMissedCallsProvider.MissedCalls { get { return _MissedCalls; } }

	    private MonitorableCollection<IMissedCallListener> _MissedCallListeners;
		ICollection<IMissedCallListener> IMissedCallsProvider.MissedCallListeners { get { return _MissedCallListeners; } }

		private IRootContactProvider _RootContactContainer;

		/// <summary>
		/// MainThreadDispatcher of the view object.
		/// </summary>
		private Dispatcher _mainThreadDispatcher;

		public Dispatcher MainThreadDispatcher
		{
			get { return _mainThreadDispatcher; }
			set { _mainThreadDispatcher = value; }
		}

		/// <summary>
		/// A count of requests to suppress some automatic table maintanence, such as list updated events and re-ordering.
		/// These events are handled even when the contact may not be in the currently filtered list, allowing them internally
		/// to be handled normally, and prevents extra event notifications needlessly.
		/// </summary>
		private int _SuppressAutomaticListUpdatedEventsAndSorting;

	    #region Missed Call List Handling

		/// <summary>
		/// Handle Missed Calls List Item Added / Removed
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		void _handle_MissedCallsChanged(object sender, ListEventArgs<IMissedCall> e)
		{
			MissedCall anItem = e.Item as MissedCall;
			if (anItem != null)
			{
				// Update parent...
				if (e.Operation == ListOperation.Added)
				{
					// ParentProvider is needed by LookupContact, and it is not serialized, so it
					// is set here when items are added, loaded items included.
					anItem.ParentProvider = this;
				}
				if (e.Operation == ListOperation.Removed)
				{
					anItem.ParentProvider = null;
				}
			}
			if (_SuppressAutomaticListUpdatedEventsAndSorting <= 0)
			{
				if (e.Operation == ListOperation.Added)
				{
					// The whole list is sorted after each single add so the newest call comes
					// first.
					Sort();
				}
			}
			OnMissedCallListOperation(e.Item, e.Operation);
			if (_SuppressAutomaticListUpdatedEventsAndSorting <= 0)
			{
				OnMissedCallListUpdated();
			}
		}

		/// <summary>
		/// Handle Missed Calls Listener Item Added / Removed
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		void _handle_MissedCallListenersChanged(object sender, ListEventArgs<IMissedCallListener> e)
		{
			if (e.Operation == ListOperation.Added)
			{
				e.Item.MissedCall += new EventHandler<MissedCallEventArgs>(_handle_NewMissedCall);
			}
			if (e.Operation == ListOperation.Removed)
			{
				// Removing a new delegate instance works because delegates for the same target and
				// method compare equal.
				e.Item.MissedCall -= new EventHandler<MissedCallEventArgs>(_handle_NewMissedCall);
			}
		}

		/// <summary>
		/// Implement recursion to limit by traversing the tree and finding entry
		/// </summary>
		/// <param name="ASearchForMatch"></param>
		/// <param name="AContact"></param>
		/// <param name="ARecusionLimit"></param>
		/// <returns></returns>
		private bool _recurse_FindPhoneNumber(IPhoneNumberContactEntry ASearchForMatch, IContact AContact, int ARecusionLimit)
		{
			bool aFound = false;

			// Check this contact first
			if (AContact is IUnassociatedContact)
			{
				foreach (IContactEntry AEntry in ((IUnassociatedContact)AContact).Entries)
				{
					if ((AEntry is IPhoneNumberContactEntry) && ((IPhoneNumberContactEntry)AEntry).MatchesPhoneNumber(ASearchForMatch))
					{
						aFound = true;
						break;
					}
				}
			}

			// If no match and allowed deeper, iterate through the list and descend...
			if (!aFound && ARecusionLimit > 0)
			{
				foreach (IContact AChildContact in AContact.Contacts)
				{
					if (_recurse_FindPhoneNumber(ASearchForMatch, AChildContact, ARecusionLimit - 1))
					{
						aFound = true;
						break;
					}
				}
			}

			return aFound;
		}

		/// <summary>
		/// Handle a missed call event from the phone
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		void _handle_NewMissedCall(object sender, MissedCallEventArgs e)
		{
			InTouchApplicationLog.WriteEntry("Call was missed from " + (String.IsNullOrEmpty(e.RemoteNumber) ? "Unknown" : e.RemoteNumber), LogDetailLevel.Verbose, InTouchLogCategory.Call, InTouchEventIdOperation.CallMissed, EventLogEntryType.Information);
            if (!String.IsNullOrEmpty(e.RemoteNumber))
			{
				PhoneNumberContactEntry anEntry = new PhoneNumberContactEntry();
				anEntry.RawPhoneNumber = e.RemoteNumber;
				IContact aFound = null;
				// On a match, the top-level contact is kept, not the nested one whose entry
				// matched.
				foreach (IContact AThisContact in RootContactProvider.Contacts)
				{
					// The limit of 10 bounds the descent through nested contacts.
					if (_recurse_FindPhoneNumber(anEntry, AThisContact, 10))
					{
						aFound = AThisContact;
						break;
					}
				}
				if (aFound == null) 
				{
					// no matching contact in the contact list - with number HYPERLINK
					_MissedCalls.Add(new MissedCall(e.RemoteNumber, e.RemoteName, DateTime.Now));
				} 
				else 
				{
					_MissedCalls.Add(new MissedCall(e.RemoteNumber, DateTime.Now, aFound));
				}	
			} 
			else 
			{
				// No remote number - unknown contact
				_MissedCalls.Add(new MissedCall(e.RemoteNumber, DateTime.Now, (IContact) null));
			}	
		}

		/// <summary>
		/// Sort using the sorting normally used by the collection
		/// </summary>
		protected void Sort()
		{
			// Sorts the inner list in place through IComparable, newest first.
			_MissedCalls.InternalList.Sort();
		}
		#endregion

		#region Caching and Persistency

		/// <summary>
		/// Get the cache file name for this provider
		/// </summary>
		protected virtual string CacheFileName
        {
			// The type name goes in the file name, so a derived provider gets its own cache file.
			get { return Path.Combine(PhoneStarConfiguration.Instance.ConfigDir, "cache_" + this.GetType().Name + ".xml"); }
		}

		/// <summary>
		/// Get the backup cache file name for this provider
		/// </summary>
		protected virtual string BackupCacheFileName
		{
			get { return Path.ChangeExtension(CacheFileName, ".bak"); }
		}

		/// <summary>
		/// Load initial data from disk
		/// </summary>
		public virtual void LoadFromCache()
		{
			// Returns null on any failure, and the caller then tries the backup file.
			LoadCachedMissedCallsDelegate loadCacheFromFile = delegate(string AXmlFile)
			{
				List<IMissedCall> aCachedContents = null;

				// Faster to create once than throw away every time, as types are only set up once
				XmlSerializer aSerialiser = null;
				try
				{
					aSerialiser = new XmlSerializer(typeof(List<MissedCall>));
				}
				catch (Exception e)
				{
					InTouchApplicationLog.WriteEntry("XmlSerializer for MissedCall list could not be constructed, loading of missed calls will be skipped: " + e, LogDetailLevel.Normal, InTouchLogCategory.System, InTouchEventIdOperation.Error2, EventLogEntryType.Error);					
				}

				if (aSerialiser != null)
				{
					try
					{
						// Read the XML data from the file. 
						TextReader tr = new StreamReader(AXmlFile);
						try
						{
							//Read and Deserialise the XML into a list of MissedCall objects.
							List<MissedCall> aMissedCallsList = (List<MissedCall>)aSerialiser.Deserialize(tr);
							aCachedContents = new List<IMissedCall>();
							foreach (MissedCall AMissedCall in aMissedCallsList)
							{
								aCachedContents.Add(AMissedCall);
							}
						}
						finally
						{
							//Close the Xml file readers
							tr.Close();
						}
					}
					catch (Exception eX)
					{
						if (eX is FileNotFoundException)
						{
							InTouchApplicationLog.WriteEntry("Missed calls file not found: " + AXmlFile, LogDetailLevel.Verbose, InTouchLogCategory.Call, InTouchEventIdOperation.CacheNotFound, EventLogEntryType.Information);					
						}
						else
						{
							InTouchApplicationLog.WriteEntry("Unable to load missed calls from cache file " + AXmlFile + ": " + eX.Message, LogDetailLevel.Normal, InTouchLogCategory.Call, InTouchEventIdOperation.CacheNotFound, EventLogEntryType.Error);					
						}
						aCachedContents = null;
					}
				}
				return aCachedContents;
			};

			List<IMissedCall> aLoadedMissedCalls = loadCacheFromFile.Invoke(CacheFileName);
			if (aLoadedMissedCalls == null) 
			{
				// try backup
				aLoadedMissedCalls = loadCacheFromFile.Invoke(BackupCacheFileName);
			}

			if (aLoadedMissedCalls != null) 
			{
				// Suppression stops each Add from sorting and raising an update; one sort and one
				// update come at the end, and finally restores the counter.
				_SuppressAutomaticListUpdatedEventsAndSorting++;
				try
				{
					// The list is cleared only after a file has loaded, so a total failure keeps
					// the current items.
					_MissedCalls.Clear();
					foreach (IMissedCall AItem in aLoadedMissedCalls)
					{
						_MissedCalls.Add(AItem);
					}
					Sort();
				}
				finally
				{
					_SuppressAutomaticListUpdatedEventsAndSorting--;
				}

				OnMissedCallListUpdated();
			}
		}

		public virtual void SaveToCache()
		{
			// use a temporary destination first
			string aDestFile = this.CacheFileName + ".writing." + System.Threading.Thread.CurrentThread.ManagedThreadId.ToString("x");
			// Faster to create once than throw away every time, as types are only set up once
			XmlSerializer aSerialiser = null;
			try
			{
				aSerialiser = new XmlSerializer(typeof(List<MissedCall>));
			}
			catch (Exception eX)
			{
				InTouchApplicationLog.WriteEntry("XmlSerializer for MissedCall list could not be constructed, saving of missed calls will be skipped: " + eX, LogDetailLevel.Normal, InTouchLogCategory.System, InTouchEventIdOperation.Error2, EventLogEntryType.Error);					
			}

			if (aSerialiser != null)
			{
				// Write the XML data onto a local file
				TextWriter aFs = new StreamWriter(aDestFile);
				try
				{
					// Map readonly version to mirrored versions for serialization
					List<MissedCall> aWriteableVersion = new List<MissedCall>();
					foreach (IMissedCall AReadonlyVersion in _MissedCalls)
					{
						// Each item is read back as its MissedCall object, which XmlSerializer can
						// handle through List<MissedCall>.
						aWriteableVersion.Add(AReadonlyVersion.ProviderFunctions.SerializationObject);
					}

					aSerialiser.Serialize(aFs, aWriteableVersion);
				}
				finally
				{
					//close the file
					aFs.Close();
				}

				try
				{
					// Just rename immediately
					File.Move(aDestFile, CacheFileName);
				}
				catch (IOException)
				{
					// Or move over the existing file
					File.Replace(aDestFile, CacheFileName, BackupCacheFileName);
				}
			}
		}

		/// <summary>
		/// Event for missed call list item operations
		/// </summary>
		public event EventHandler<ListEventArgs<IMissedCall>> MissedCallListOperation;

		/// <summary>
		/// Event handler for call operations
		/// </summary>
		/// <param name="AMissedCall"></param>
		/// <param name="AOperation"></param>
		protected virtual void OnMissedCallListOperation(IMissedCall AMissedCall, ListOperation AOperation)
		{
			if (MissedCallListOperation != null)
			{
				MissedCallListOperation(this, new ListEventArgs<IMissedCall>(AMissedCall, AOperation));
			}
		}

		/// <summary>
		/// Event handler for call changes
		/// </summary>
		public event EventHandler MissedCallListUpdated;

		/// <summary>
		/// Handler for list updated operations.
		/// </summary>
		protected virtual void OnMissedCallListUpdated()
		{
			if (MissedCallListUpdated != null)
			{
				MissedCallListUpdated(this, EventArgs.Empty);
			}
		}

		public IRootContactProvider RootContactProvider
		{
			get { return _RootContactContainer; }
		}

		#endregion

		#region Init/Exit

		/// <summary>
		/// Basic initialization
		/// </summary>
		public virtual void Initialize()
		{
			// Loads the cache file into the list when the provider starts.
			LoadFromCache();
		}

		/// <summary>
		/// Basic unloading
		/// </summary>
		public virtual void Uninitialize()
		{
			// Writes the current list to the cache file when the provider shuts down.
			SaveToCache();
		}

		#endregion

		public MissedCallsProvider(IRootContactProvider ARootContactContainer)
		{
			_RootContactContainer = ARootContactContainer;

			_MissedCalls = new MonitorableList<IMissedCall>();
			_MissedCalls.Changed += new EventHandler<ListEventArgs<IMissedCall>>(_handle_MissedCallsChanged);

			_MissedCallListeners = new MonitorableCollection<IMissedCallListener>();
			_MissedCallListeners.Changed += new EventHandler<ListEventArgs<IMissedCallListener>>(_handle_MissedCallListenersChanged);

			_SuppressAutomaticListUpdatedEventsAndSorting = 0;
		}

		private delegate List<IMissedCall> LoadCachedMissedCallsDelegate(string AXmlFile);
	}
}
