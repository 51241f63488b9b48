namespace ZentaTor.BriraTia.Model.Contacts
{
    using System;
    using System.Collections.Generic;
    using System.Xml;
    using ZentaTor.BriraTia.LogUtils;
    
    /// <summary>
    /// Maps a phone number entry to its dialing override text; the dictionary itself is used as the
    /// lock object around bulk reads and writes.
    /// </summary>
    internal class DialingOverrideTable : Dictionary<PhoneNumberContactEntryID, string>, IXmlDataFileSection
    {
        /// <summary>
        /// The label for item entries and groups
        /// </summary>
        private const string ItemTagName = "Item";

        /// <summary>
        /// Read the dialing override information from xml
        /// </summary>
        /// <param name="OwnerDocument"></param>
        /// <param name="SectionElement"></param>
        public virtual void LoadFromXML(XmlDocument OwnerDocument, XmlElement SectionElement)
        {
            Dictionary<PhoneNumberContactEntryID, string> loadedData = new Dictionary<PhoneNumberContactEntryID, string>();
            // GetElementsByTagName searches all descendants, not just direct children, so nested
            // Item elements are also picked up.
            XmlNodeList itemElementList = SectionElement.GetElementsByTagName(ItemTagName);
            foreach (XmlNode itemNode in itemElementList)
            {
                XmlElement itemElement = itemNode as XmlElement;
                if (itemElement != null)
                {
                    try
                    {
                        XmlNodeList phoneNumberIdElementList = itemElement.GetElementsByTagName("phonenumberid");
                        // Items without a phonenumberid or override child are skipped silently,
                        // and only the first of each is used.
                        if (phoneNumberIdElementList.Count > 0)
                        {
                            PhoneNumberContactEntryID phoneNumberId = new PhoneNumberContactEntryID(phoneNumberIdElementList[0] as XmlElement);
                            XmlNodeList overrideElementList = itemElement.GetElementsByTagName("override");
                            if (overrideElementList.Count > 0)
                            {
                                // A duplicate phone number id throws in Add and is caught below,
                                // so only the first entry for that id is kept.
                                loadedData.Add(phoneNumberId, overrideElementList[0].InnerText);
                            }
                        }
                    }
                    catch
                    {
                        try
                        {
                            // A bad item is logged and skipped so the rest of the section still
                            // loads.
                            InTouchApplicationLog.WriteEntry("DialingOverrideTable.LoadFromXML could not parse: " + itemElement, LogDetailLevel.Verbose, InTouchLogCategory.Contacts, InTouchEventIdOperation.Loading, System.Diagnostics.EventLogEntryType.Warning);
                        }
                        catch { }
                    }
                }
            }
            // load it all in one go to reduce time that the dictionary is locked
            lock (this)
            {
                // The table is replaced wholesale inside one lock, so readers that lock see either
                // the old or the new contents, never a mix.
                Clear();
                foreach (KeyValuePair<PhoneNumberContactEntryID, string> loadedPair in loadedData)
                {
                    Add(loadedPair.Key, loadedPair.Value);
                }
            }
        }


        /// <summary>
        /// write all the deviations from standard formatting to xml section
        /// </summary>
        public virtual XmlElement SaveToXML(XmlDocument OwnerDocument)
        {
            XmlElement retval = OwnerDocument.CreateElement(SectionTag);
            Dictionary<PhoneNumberContactEntryID, string> dataCopy = null;
            lock (this)
            {
                // create a copy of the data to reduce dictionary lock time
                dataCopy = new Dictionary<PhoneNumberContactEntryID, string>(this);
            }
            
            foreach (KeyValuePair<PhoneNumberContactEntryID, string> item in dataCopy)
            {
                try
                {
                    XmlElement itemElement = OwnerDocument.CreateElement(DialingOverrideTable.ItemTagName);
                    {
                        // A key that fails to serialise drops only that item; the caught error is
                        // logged and the rest are still written.
                        itemElement.AppendChild(item.Key.SerializeToXML(OwnerDocument));
                        XmlElement backNumber = OwnerDocument.CreateElement("override");
                        backNumber.InnerText = item.Value;
                        itemElement.AppendChild(backNumber);
                    }
                    retval.AppendChild(itemElement);
                }
                catch (Exception ex)
                {
                    try
                    {
                        InTouchApplicationLog.WriteEntry(string.Format("DialingOverrideTable.SaveToXML could not serialize override \"{0}\" {1}:\n{2}", item.Key.ToString(), item.Value, ex.ToString()), LogDetailLevel.Verbose, InTouchLogCategory.Contacts, InTouchEventIdOperation.Saving, System.Diagnostics.EventLogEntryType.Warning);
                    }
                    catch { }
                }
            }
            return retval;
        }
            
        /// <summary>
        /// xml element which identifies this dataset
        /// </summary>
        private readonly string _SectionTag;
        
            
        /// <summary>
        /// xml element which identifies this dataset
        /// </summary>
        public string SectionTag
        {
            get { return _SectionTag; }
        }

        /// <summary>
        /// A data file to save the table to
        /// </summary>
        private readonly XmlDataFile _parentXmlDataFile;

        /// <summary>
        /// Gets the XML data file that is the serialisation mechanism
        /// </summary>
        public XmlDataFile ParentXmlDataFile
        {
            get
            {
                return _parentXmlDataFile;
            }
        }

        /// <summary>
        /// loads the table from storage synchronously.
        /// </summary>
        public void Load()
        {
            // load the data file sync -- which then triggers the load of each of the xml sections sync
            ParentXmlDataFile.Load_Blocking();
        }
        
        /// <summary>
        /// stores the table, synchronously.
        /// </summary>
        /// <remarks>
        /// blocking
        /// </remarks>
        public void Save()
        {
            // Invalidate first so the blocking save includes this section.
            Invalidate();
            ParentXmlDataFile.Save_Blocking(false);
        }

        /// <summary>
        /// Requests that the table is stored sometime soon
        /// </summary>
        public void Invalidate()
        {
            // flag the containing file as containing unsaved stuffs
            ParentXmlDataFile.Invalidate(SectionTag);
        }
        
        /// <summary>
        /// A constructor that registers the table against the XmlDataFile
        /// </summary>
        /// <param name="parentXmlDataFile">the host for the xml section where the table is held</param>
        /// <param name="ASectionTag">the xml element name of the table if it is to be stored in its host file</param>
        /// <remarks>
        /// Apart from registering it in the file, this does not Load the items from the file
        /// </remarks>
        public DialingOverrideTable(XmlDataFile parentXmlDataFile, string ASectionTag)
        {
            if (parentXmlDataFile == null)
            {
                throw new ArgumentNullException();
            }
       
            // remember the tag for saving in the container data file
            _SectionTag = ASectionTag;
            _parentXmlDataFile = parentXmlDataFile;

            // tell the parent xml file that it has this table as a section to extend the host data file with
            ParentXmlDataFile.RegisterSection(this);

        }   
    }

}
