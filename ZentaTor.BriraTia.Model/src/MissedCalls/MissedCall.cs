using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using ZentaTor.BriraTia.Model.Contacts;
using ZentaTor.BriraTia.LogUtils;

namespace ZentaTor.BriraTia.Model.MissedCalls
{
	/// <summary>
	/// A missed call that XmlSerializer stores as attributes; it compares newest first and counts
	/// as equal on time, number and contact id.
	/// </summary>
	public class MissedCall : IMissedCall, IMissedCallProviderFunctions, IComparable, System.Collections.IEqualityComparer
    {
        private DateTime _TimeOfCall;

        [XmlAttribute("time")]
        public DateTime TimeOfCall
        {
            get { return _TimeOfCall; }
            set
            {
                _TimeOfCall = value;
            }
        }

        [XmlAttribute("name")]
        public string RemoteName
        {
            get { return _RemoteName; }
            set
            {
                // Null is stored as empty so that string comparison and hashing never meet null.
                if (value == null) _RemoteName = string.Empty;
                else
				{
					_RemoteName = value;
				}
            }
        }

        [XmlAttribute("number")]
        public string RemoteNumber
        {
            get { return _RemoteNumber; }
            set
            {
                if (value == null) _RemoteNumber = string.Empty;
                else
				{
					_RemoteNumber = value;
				}
            }
        }

		private string _RemoteNumber = string.Empty;
        private string _RemoteName = string.Empty;

		[XmlAttribute("id")]
		public string ContactUniqueIdentifier
		{
			get { return _ContactUniqueIdentifier; }
			set { _ContactUniqueIdentifier = value; }
		}

        /// <summary>
        /// Called by the missed call provider to look up contacts based on the cached unique identifier
        /// </summary>
        /// <returns></returns>
		/// <remarks>Stores result of 'recalc' for reuse. If possibly stale, need to force 'recalc' whenever contact manager is changed.</remarks>
        public IContact LookupContact()
        {
            // A contact found earlier is reused and never looked up again, so a changed contact
            // list needs _MatchingContact to be cleared.
            IContact aFound = _MatchingContact;
            if (aFound == null && ParentProvider != null)
            {
                if (string.IsNullOrEmpty(ContactUniqueIdentifier))
                {
                    if (!string.IsNullOrEmpty(RemoteNumber))
                    {
						// Do nothing - Back Reference Lookup by another number is no longer valid as we want to show unidentified when necessary
                    }
                }
                else
                {
					MissedCallsProvider aMCP = ParentProvider as MissedCallsProvider;
					if (aMCP != null && aMCP.RootContactProvider != null)
					{
						// Use the ID to see if its still valid using fast lookup
						aFound = aMCP.RootContactProvider.GetContactByUniqueID(ContactUniqueIdentifier);
						_MatchingContact = aFound;
						if (_MatchingContact != null)
						{
							// Update name in case changed
							_RemoteName = _MatchingContact.Name.DisplayName;
						}
					}
                }
            }
            return aFound;
        }

		/// <summary>
		/// Returns this to an interface that will be obscured to non-serialization functions
		/// </summary>
        public IMissedCallProviderFunctions ProviderFunctions
        {
			get { return this; }
        }

		MissedCall IMissedCallProviderFunctions.SerializationObject
		{ get { return this; } }

		int IComparable.CompareTo(Object obj)
		{
			if (obj is IMissedCall)
			{
				IMissedCall compareme = (IMissedCall)obj;
				// The sign is negated so a later TimeOfCall sorts first, which gives the
				// newest-first order used by Sort.
				return -(this.TimeOfCall.CompareTo(compareme.TimeOfCall));
			}
			else
			{
				throw new ArgumentException();
			}
		}

		bool System.Collections.IEqualityComparer.Equals(Object x, Object y)
		{
			if (x == null) return false;
			MissedCall aMCX = x as MissedCall;
			if (aMCX == null) return false;

			// Uses the override below, so the result follows time, number and contact id.
			return aMCX.Equals(y);
		}

		int System.Collections.IEqualityComparer.GetHashCode(Object obj)
		{
			if (obj == null)
			{
				throw new ArgumentException();
			}
			else
			{
				return obj.GetHashCode();
			}
		}

		// Override object equality
		public override bool Equals(object obj)
		{
			//Check for null and compare run-time types.
			if (obj == null)
			{
				return false;
			}
			MissedCall aMC = obj as MissedCall;
			if (aMC == null)
			{
				return false;
			}

			// RemoteName is left out, so calls differing only in the shown name are equal.
			return (this._TimeOfCall == aMC.TimeOfCall) && 
				(this._RemoteNumber == aMC.RemoteNumber) &&
				(this._ContactUniqueIdentifier == aMC.ContactUniqueIdentifier);
		}

		public override int GetHashCode()
		{
			// The hash joins the same three fields as Equals; a null identifier adds nothing to
			// the concatenation.
			String anUnqueKey = ContactUniqueIdentifier + RemoteNumber + TimeOfCall.Ticks;
			return anUnqueKey.GetHashCode();  
		}

		/// <summary>
		/// Backing reference to parent
		/// </summary>
		private IMissedCallsProvider _ParentProvider;

		/// <summary>
		/// Cached lookup of contact entry
		/// </summary>
		private IContact _MatchingContact;

		/// <summary>
		/// Unique identifier assigned during id time by contact list provider
		/// </summary>
		private string _ContactUniqueIdentifier;

		/// <summary>
		/// Backing reference to parent of this provider
		/// </summary>
		/// <remarks>This is not serialized and may not be loaded as an object hierarchy is loaded</remarks>
		[XmlIgnore()]
		public IMissedCallsProvider ParentProvider
		{
			get { return _ParentProvider; }
			set
			{
				if (value != _ParentProvider) 
				{
					_ParentProvider = value;
				}
			}
		}

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="ARemoteNumber"></param>
        /// <param name="ARemoteName"></param>
        /// <param name="ATimeOfCall"></param>
		public MissedCall(string ARemoteNumber, string ARemoteName, DateTime ATimeOfCall) : this(ARemoteNumber, ATimeOfCall, null) 
		{
			// The contact constructor is passed null, so a name given here is kept only when it is
			// non-empty.
			if (!string.IsNullOrEmpty(ARemoteName)) _RemoteName = ARemoteName;
		}

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="ARemoteNumber"></param>
        /// <param name="ATimeOfCall"></param>
        /// <param name="ACallerContact"></param>
		public MissedCall(string ARemoteNumber, DateTime ATimeOfCall, IContact ACallerContact)
        {
			_MatchingContact = ACallerContact;
			if (_MatchingContact != null)
			{
				// A matched contact's display name takes the place of any name passed in.
				_RemoteName = _MatchingContact.Name.DisplayName;
			}
            _TimeOfCall = ATimeOfCall;
            // Goes through the setter so that a null number becomes empty.
            RemoteNumber = ARemoteNumber;
            if (ACallerContact != null)
            {
                _ContactUniqueIdentifier = ACallerContact.UniqueIdentifier;
            }
        }
        /// <summary>
        /// Constructor (XML Loading)
        /// </summary>
        public MissedCall()
        {
        }

    }
}
