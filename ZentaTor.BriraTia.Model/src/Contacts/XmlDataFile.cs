using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml; // for XmlDocument
using System.Threading; // for ThreadStart delegate
using System.Windows.Threading; // for Dispatcher
using System.IO;
using ZentaTor.BriraTia.LogUtils;

namespace ZentaTor.BriraTia.Model.Contacts
{
	/// <summary>
	/// Generic XmlDataFile cache class
	/// Contacts XML file object
	/// </summary>
	public class XmlDataFile
	{
		/// <summary>
		/// Dispatcher used to schedule background physical save operations.
		/// </summary>
		private Dispatcher _mainThreadDispatcher;

		/// <summary>
		/// Root tag
		/// </summary>
		private string _rootTag;

		/// <summary>
		/// File name
		/// </summary>
		private string _FileName;

		/// <summary>
		/// Backup File name
		/// </summary>
		private string _BackupFileName;

		/// <summary>
		/// an owner document object which is loaded from last file
		/// </summary>
		private XmlDocument _ownerDocument; 

		/// <summary>
		/// Serialises save operations on the shared owner document
		/// </summary>
		private readonly object _saveLock = new object();

		/// <summary>
		/// dictionary of contact sections height the key equals the section sectionTag and the value is the section
		/// </summary>
		private Dictionary<string, IXmlDataFileSection> _SectionsByTag;

		/// <summary>
		/// Dictionary of invalidate contact sections.
		/// The key equals the section sectionTag and the value is the section
		/// </summary>
		private Dictionary<string, IXmlDataFileSection> _InvalidSectionsByTag;

		/// <summary>
		/// get and set the FileName parameter.
		/// </summary>
		public string FileName
		{
			get { return _FileName; }
			set { _FileName = value; }
		}

		/// <summary>
		/// Get and set the FileName parameter.
		/// </summary>
		public string BackupFileName
		{
			get { return _BackupFileName; }
			set { _BackupFileName = value; }
		}

		/// <summary>
		/// Main cache file must be initially invalidated by the in memory cache
		/// layer.
		/// </summary>
		public void Invalidate(string ASectionTag)
		{
			// Invalidate may be called from any thread; the section lookup and invalid set are
			// guarded by the _SectionsByTag lock, while the save itself is posted to the
			// dispatcher thread.
			IXmlDataFileSection aXmlDataFileSection = null;

			lock (_SectionsByTag)
			{
				// Unregistered tags are ignored, and a tag already marked invalid is not added
				// twice, so Add cannot throw on a duplicate key.
				if (_SectionsByTag.TryGetValue(ASectionTag, out aXmlDataFileSection) && !_InvalidSectionsByTag.ContainsKey(ASectionTag))
				{
					_InvalidSectionsByTag.Add(ASectionTag, aXmlDataFileSection);
				}
			}

			// Every call queues a save at ApplicationIdle, even when the tag was already pending
			// or unknown; repeated queued saves find an empty invalid set and write nothing.
			_mainThreadDispatcher.BeginInvoke(new ThreadStart(BackgroundSaveOfAnyChanges), DispatcherPriority.ApplicationIdle); 
		}

		/// <summary>
		/// Entry point for saving the changed sections in the background.
		/// </summary>
		public void BackgroundSaveOfAnyChanges()
		{
			Save_Blocking(false);
		}

		/// <summary>
		/// Entry point for saving all sections in the background.
		/// </summary>
		public void BackgroundSaveAll()
		{
			Save_Blocking(true);
		}

		/// <summary>
		/// Get the Invalidated parameter.
		/// </summary>
		public bool Invalidated
		{
			get
			{
				// Both dictionaries share the lock on _SectionsByTag, so readers of the invalid
				// set must take that same lock.
				lock (_SectionsByTag)
				{
					return _InvalidSectionsByTag.Count > 0;
				}
			}
		}

		/// <summary>
		/// Register a section to be associated with this file.  The section will be notified of
		/// all XML events, as well as periodic save opportunities.
		/// </summary>
		/// <param name="ANewSection"></param>
		public void RegisterSection(IXmlDataFileSection ANewSection)
		{
			lock (_SectionsByTag)
			{
				// Add throws on a duplicate SectionTag, so each tag can be registered once per
				// file.
				_SectionsByTag.Add(ANewSection.SectionTag, ANewSection);
			}
		}

		/// <summary>
		/// This function is used to load an physical xml data from file. 
		/// The function checks if there are file exist at all, if file don't exist creates an XML file with an element of a root tag and there is 
		/// nothing more to load.
		/// else the function will load an xml file data 
		/// </summary>
		public void Load_Blocking()
		{
			XmlDocument xmlDocument = new XmlDocument();
			// With no resolver, external DTDs and entities are not fetched while loading.
			xmlDocument.XmlResolver = null;
			try
			{
				// A missing or unreadable main file falls back to the backup; if both fail, the
				// document stays empty and the root element is created below.
				xmlDocument.Load(FileName);
			}
			catch (Exception)
			{
				try
				{
					xmlDocument.Load(BackupFileName);
				}
				catch (Exception)
				{
					//xmlDataFile parameter is NOT READY in the file System 
				}
			}

			XmlElement aFileSectionsCollectionElement = xmlDocument[_rootTag];
			if (aFileSectionsCollectionElement == null)
			{
				aFileSectionsCollectionElement = xmlDocument.CreateElement(_rootTag);
				xmlDocument.AppendChild(aFileSectionsCollectionElement);
			}

			// Copy the sections list the while holding the lock to avoid deadlock on nested locking calls
			// to section repository
			List<IXmlDataFileSection> allSections;

			lock (_SectionsByTag)
			{
				// The loaded document replaces the current one, so later saves write into it and
				// keep any elements of unregistered sections.
				_ownerDocument = xmlDocument;
				if (_InvalidSectionsByTag.Count > 0)
				{
					// Ignore any invalid sections loaded, since they will have been filled in from file as part of the LoadFromXML calls
					_InvalidSectionsByTag.Clear();
				}
				// The section list is copied under the lock so LoadFromXML runs outside it; a
				// section that calls back into Invalidate would otherwise block under nested
				// locking.
				allSections = new List<IXmlDataFileSection>(_SectionsByTag.Values);
			}

			foreach (IXmlDataFileSection aThisSection in allSections)
			{
				XmlElement aThisSectionsElementInOldDoc = aFileSectionsCollectionElement[aThisSection.SectionTag];
				if (aThisSectionsElementInOldDoc == null)
				{
					// A section absent from the file gets an empty element, so LoadFromXML never
					// receives null.
					aThisSectionsElementInOldDoc = _ownerDocument.CreateElement(aThisSection.SectionTag);
					aFileSectionsCollectionElement.AppendChild(aThisSectionsElementInOldDoc);
				}
				aThisSection.LoadFromXML(_ownerDocument, aThisSectionsElementInOldDoc);
			}
		}

		/// <summary>
		/// This function is used to save the physical xml data in file.
		/// save a physical xml file if it was invalidated previously
		/// </summary>
		public void Save_Blocking(bool AForceFullUpdate)
		{
			lock (_saveLock)
			try
			{
				XmlElement fileSectionsCollection = _ownerDocument[_rootTag];
				if (fileSectionsCollection == null)
				{
					fileSectionsCollection = _ownerDocument.CreateElement(_rootTag);
					_ownerDocument.AppendChild(fileSectionsCollection);
				}

				List<IXmlDataFileSection> sectionsToUpdate;
				lock (_SectionsByTag)
				{
					if (AForceFullUpdate)
					{
						sectionsToUpdate = new List<IXmlDataFileSection>(_SectionsByTag.Values);
					}
					else
					{
						// Without a forced full update, only sections marked through Invalidate
						// are written.
						sectionsToUpdate = new List<IXmlDataFileSection>(_InvalidSectionsByTag.Values);
					}
					// The invalid set is cleared before writing; a section invalidated during this
					// save is picked up by the next queued save.
					_InvalidSectionsByTag.Clear();
				}

				// With nothing to write, the file is left untouched.
				if (sectionsToUpdate.Count > 0)
				{
					foreach (IXmlDataFileSection AThisSection in sectionsToUpdate)
					{
						// First delete previous section
						// Allow for delta writing and thus more than one similarly named element just in case!
						XmlNodeList thisSectionsPreviousElements = fileSectionsCollection.GetElementsByTagName(AThisSection.SectionTag);
						// The loop runs backwards because removing a node shrinks the live
						// XmlNodeList.
						for (int i = thisSectionsPreviousElements.Count - 1; i >= 0; i--)
						{
							XmlNode thisSectionsPreviousElement = thisSectionsPreviousElements[i];
							fileSectionsCollection.RemoveChild(thisSectionsPreviousElement);
						}
						// Now save the new element
						XmlElement thisSectionsElement = AThisSection.SaveToXML(_ownerDocument);
						fileSectionsCollection.AppendChild(thisSectionsElement);
					}

					// Calculate unique file in order to reduce file lock errors
					string destFileName = FileName + ".writing." + Thread.CurrentThread.ManagedThreadId.ToString("x");
					if (File.Exists(destFileName))
					{
						File.Delete(destFileName);
					}
					_ownerDocument.Save(destFileName);
					try
					{
						// Just rename immediately
						File.Move(destFileName, FileName);
					}
					catch (IOException)
					{
						// Or move over the existing file
						File.Replace(destFileName, FileName, BackupFileName);
					}
				}
			}
			catch (Exception ex)
			{
				// Any failure is logged and swallowed, so a failed save never reaches the
				// dispatcher.
				InTouchApplicationLog.WriteEntry("XmlDataFile.Save_Blocking exception: " + ex, LogDetailLevel.Normal, InTouchLogCategory.System, InTouchEventIdOperation.Error, System.Diagnostics.EventLogEntryType.Error);
			}
		}

		/// <summary>
		/// Constructor
		/// </summary>
		public XmlDataFile(Dispatcher mainThreadDispatcher) : this(mainThreadDispatcher, "InTouchConfig") { }

		/// <summary>
		/// Constructor. 
		/// Assigns the rootTag
		/// </summary>
		/// <param name="mainThreadDispatcher"></param>
		/// <param name="rootTag"></param>
		public XmlDataFile(Dispatcher mainThreadDispatcher, string rootTag)
		{
			// The dispatcher is required because Invalidate posts every save to it.
			if (mainThreadDispatcher == null) throw new ArgumentNullException("AMainThreadDispatcher");
			if (String.IsNullOrEmpty(rootTag)) throw new ArgumentNullException("rootTag");

			_rootTag = rootTag;
			_mainThreadDispatcher = mainThreadDispatcher;
			_SectionsByTag = new Dictionary<string, IXmlDataFileSection>();
			_InvalidSectionsByTag = new Dictionary<string, IXmlDataFileSection>();
			// Until Load_Blocking runs, saves write into this empty document, and Save_Blocking
			// creates the root element.
			_ownerDocument = new XmlDocument();
		}

	}
}
