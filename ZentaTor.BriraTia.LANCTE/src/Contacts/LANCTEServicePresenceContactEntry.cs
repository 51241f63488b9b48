namespace ZentaTor.BriraTia.LANCTE.Contacts
{
    using ZentaTor.BriraTia.Model.Services;
	using ZentaTor.BriraTia.LANCTE.Service;

    using ZentaTor.BriraTia.Model.Contacts;

    /// <summary>
    /// Represents a <see cref="PresenceContactEntry"/> that is sourced from a
    /// presence service provider.
    /// </summary>
    /// <remarks>
    /// This class is a concrete entity that implements: <see cref="IServicePresenceContactEntry"/>
    ///
    /// A specialized <see cref="ContactEntryBase"/> that derives from <see cref="PresenceContactEntry"/>
    /// to incorporate the characteristics of a <see cref="IContactEntry"/>. The basic unit of
    /// information that represents service-specific information for a <see
    /// cref="IUnassociatedContact"/>.
    ///
    /// If several <see cref="IServicePresenceContactEntry"/> are associated with an <see
    /// cref="IUnassociatedContact"/>, the same <see cref="IUnassociatedContact"/> can be rendered for
    /// specific services based on the corresponding <see
    /// cref="IServicePresenceContactEntry"/>.
    /// </remarks>
    public class LANCTEServicePresenceContactEntry : LANCTEPresenceContactEntry, ILANCTEServicePresenceContactEntry
    {
        #region Private Methods

        /// <summary>
        /// Tests for a match between two contact entries.
        /// </summary>
        /// <param name="AContactEntry">The contact entry to be compared to this one.</param>
        /// <returns>True if the two entries represent the same contact.</returns>
        protected override bool IsIdenticalTo(ContactEntryBase AContactEntry)
        {
            // The type test runs first, so the base comparison is reached only for this entry type
            // or a subclass of it. An entry of any other type never matches, even when its base
            // fields agree.
            return AContactEntry is LANCTEServicePresenceContactEntry && base.IsIdenticalTo(AContactEntry);
        }

        /// <summary>
        /// Gets the hash code for the parts of the contact entry contact that are not
        /// presumed to change.
        /// </summary>
        /// <returns>A hash code for this service contact entry.</returns>
        protected override int GetContactEntryDetailsHash()
        {
            // Mixing in the runtime type keeps entries of different types with the same presence
            // source apart in hashed collections. This matches the type test in IsIdenticalTo.
            return (PresenceSource != null ? PresenceSource.GetHashCode() : 0) ^ GetType().GetHashCode();
        }
        #endregion

        #region Private Members

        /// <summary>
        /// Both fields keep their default value until first assigned. No constructor here sets
        /// them, so creating an entry raises no change notification.
        /// </summary>
        private ServiceAPIState _apiState;
        private ServiceAvailabilityStatus _status;
		#endregion

		#region Public Properties

		/// <summary>
		/// Gets or sets the API state.
		/// </summary>
		/// <value>A <see cref="ServiceAPIState"/> value that represents this
		/// contact's pservice's API status.</value>
		public ServiceAPIState APIState
		{
			get { return _apiState; }
			set
			{
				// Assigning the value already held does nothing, so listeners hear only real
				// changes.
				if (value != _apiState)
				{
					// The field is stored before OnChanged so that listeners reading APIState see
					// the new value.
					_apiState = value;
					OnChanged();
				}
			}
		}
		/// <summary>
		/// Gets or sets the availability status.
		/// </summary>
		/// <value>A <see cref="ServiceAvailabilityStatus"/> value that represents this
		/// contact's service availability status.</value>
		public ServiceAvailabilityStatus Status
		{
			get { return _status; }
			set
			{
				// Repeated assignments of the same status raise no notification.
				if (value != _status)
				{
					// The field is stored before OnChanged so that listeners reading Status see
					// the new value.
					_status = value;
					OnChanged();
				}
			}
        }
        #endregion

        #region Constructors

        /// <summary>
        /// Constructs an empty instance of <see cref="LANCTEServicePresenceContactEntry"/>.
        /// </summary>
        /// <param name="contact">The unassociated contact.</param>
        public LANCTEServicePresenceContactEntry(IUnassociatedContact contact)
            : base(contact)
        {
        }

        /// <summary>
        /// Constructs a populated instance of <see cref="LANCTEServicePresenceContactEntry"/>.
        /// </summary>
        /// <param name="contact">A <see cref="IUnassociatedContact"/> to be paired with this presence.</param>
        /// <param name="presence">A <see cref="IBcmDevicePresence"/> that represents the presence information of the a specific contact or extenral device.</param>
        public LANCTEServicePresenceContactEntry(IUnassociatedContact contact, IBcmDevicePresence presence)
            : base(contact, presence)
        {
        }

        /// <summary>
        /// Constructs an empty instance of <see cref="LANCTEServicePresenceContactEntry"/>.
        /// </summary>
        public LANCTEServicePresenceContactEntry()
            : base()
        {
        }
        #endregion
    }
}
