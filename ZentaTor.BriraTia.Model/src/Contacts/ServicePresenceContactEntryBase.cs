/*
 * Base for contact entries that carry a service's API state and availability status, raising the
 * inherited change notification whenever either value actually changes; two entries count as
 * identical when they share a parent contact, and these entries never match a text search.
 */
using ZentaTor.BriraTia.Model.Services;

namespace ZentaTor.BriraTia.Model.Contacts
{
    public abstract class ServicePresenceContactEntryBase : ContactEntryBase, IServicePresenceContactEntry
    {
        /// <summary>
        /// The API state starts as ApiUnknownState, while _status starts at its enum's default
        /// value.
        /// </summary>
        private ServiceAPIState _apiState = ServiceAPIState.ApiUnknownState;
        private ServiceAvailabilityStatus _status;

        #region Constructors


        public ServicePresenceContactEntryBase(IUnassociatedContact contact) : base(contact)
        {
        }

        /// <summary>
        /// Parameterless constructor for serialization purposes
        /// </summary>
        public ServicePresenceContactEntryBase()
        {
        }


        #endregion



        /// <summary>
        /// Only ParentContact, compared with ==, decides identity; no other field of the entry is
        /// looked at.
        /// </summary>
        protected override bool IsIdenticalTo(ContactEntryBase AContactEntry)
        {
            return AContactEntry.ParentContact == ParentContact; // parent contact is inherently unique
        }

        /// <summary>
        /// Always false, so a search term never matches on this entry.
        /// </summary>
        public override bool ContainsSubstring(string ASearchString)
        {
            return false;
        }


        #region IServicePresenceContactEntry Members

        public ServiceAPIState APIState
        {
            get
            {
                return _apiState;
            }
            set
            {
                // Because of the inequality check, assigning the current value again raises no
                // OnChanged.
                if (value != _apiState)
                {
                    _apiState = value;
                    OnChanged();
                }
            }
        }

        public ServiceAvailabilityStatus Status
        {
            get
            {
                return _status;
            }
            set
            {
                if (value != _status)
                {
                    _status = value;
                    OnChanged();
                }
            }
        }

        #endregion
    }
}
