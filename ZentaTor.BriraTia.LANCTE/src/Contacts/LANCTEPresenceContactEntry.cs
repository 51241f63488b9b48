/*
 * Presents one device's presence as an entry of a contact. Its state comes from the
 * IBcmDevicePresence held in PresenceSource, or Unavailable when there is none, and each Changed
 * event raised by that source is passed on through OnChanged. The subscription goes through a
 * WeakReference relay, so the device does not keep the entry alive, and the relay removes itself
 * from the source on the first event after the entry has been collected. Two entries count as
 * identical when they hold the same source reference.
 */
using System;
using System.Xml.Serialization;

using ZentaTor.BriraTia.LANCTE.Service;
using ZentaTor.BriraTia.Model.Contacts;
using ZentaTor.BriraTia.Model.Patterns;

namespace ZentaTor.BriraTia.LANCTE.Contacts
{
	#region LANCTEPresenceContactEntry

	public class LANCTEPresenceContactEntry : ContactEntryBase, ILANCTEPresenceContactEntry
	{
		private IBcmDevicePresence _PresenceSource;

		/// <summary>
		/// The device's Changed event holds this relay rather than the entry; Target is the entry
		/// and reads null once it has been collected.
		/// </summary>
		class WeakReferenceChangedEvent : WeakReference
		{
			public void ChangedHandler( object sender, EventArgs args )
			{
				LANCTEPresenceContactEntry ce = (LANCTEPresenceContactEntry)Target;
				if ( ce != null )
				{
					ce.PresenceSource_Changed( sender, args );
				}
				else
				{
					IBcmDevicePresence bcmDp = sender as IBcmDevicePresence;
					if ( bcmDp != null )
					{
						bcmDp.Changed -= ChangedHandler;
					}
				}
			}

			public WeakReferenceChangedEvent( LANCTEPresenceContactEntry target )
				: base( target )
			{
			}
		}

		private WeakReferenceChangedEvent _WeakReferenceChangedEvent;

		#region Private Methods

		protected override void AcceptVisitor( IContactEntryVisitor AVisitor )
		{
			( (Patterns.ILANCTEAssembly_ContactEntryVisitor)AVisitor.LANCTEAssemblyVisitor ).Visit( this );
		}

		BcmDevicePresenceState ILANCTEPresenceContactEntry.State
		{
			get { return ( PresenceSource != null ) ? PresenceSource.State : BcmDevicePresenceState.Unavailable; }
		}

		string ILANCTEPresenceContactEntry.Hint
		{
			get { return "Hint not implemented yet"; }
		}

		#endregion

		#region Private Methods
		private void PresenceSource_Changed( object sender, EventArgs e )
		{
			OnChanged();
		}
		#endregion

		#region Override methods
		public override string EntryTitle_LocalizationID
		{
			get { return "LANCTE_PresenceContactEntry_Title"; }
		}

		public override string EntryDescription_LocalizationID
		{
			get { return "LANCTE_PresenceContactEntry_Description"; }
		}
		#endregion

		#region Public Fields

		/// <summary>
		/// The device presence whose changes this contact entry reflects.
		/// </summary>
		[XmlIgnore]
		public IBcmDevicePresence PresenceSource
		{
			get
			{
				return _PresenceSource;
			}
			set
			{
				// Created once and reused, so the -= below names the same handler delegate that
				// the earlier += added and actually detaches it.
				if ( _WeakReferenceChangedEvent == null )
				{
					_WeakReferenceChangedEvent = new WeakReferenceChangedEvent( this );
				}

				if ( _PresenceSource != null )
				{
					_PresenceSource.Changed -= _WeakReferenceChangedEvent.ChangedHandler;
				}
				_PresenceSource = value;

				if ( _PresenceSource != null )
				{
					_PresenceSource.Changed += _WeakReferenceChangedEvent.ChangedHandler;
				}
			}
		}
		#endregion

		#region IContactEntry Members

		public override bool ContainsSubstring( string ASearchString )
		{
			// Text searches never match on this entry.
			return false;
		}
		#endregion

		#region ContactEntryBase overridden members
		protected override bool IsIdenticalTo( ContactEntryBase AContactEntry )
		{
			LANCTEPresenceContactEntry other = AContactEntry as LANCTEPresenceContactEntry;
			return other != null
				 && other.PresenceSource == PresenceSource;
		}

		protected override int GetContactEntryDetailsHash()
		{
			// A null source hashes to 0; otherwise the source's hash is used, matching the
			// reference comparison in IsIdenticalTo.
			if ( PresenceSource == null )
			{
				return 0;
			}
			return PresenceSource.GetHashCode();
		}
		#endregion

		#region IAcceptsVisitor interface methods

		public void AcceptVisitor( IVisitor visitor )
		{
			( visitor as Patterns.ILANCTEPresenceContactEntryVisitor ).Visit( this );
		}

		#endregion

		#region Construction
		public LANCTEPresenceContactEntry( IUnassociatedContact AContact )
			: base( AContact )
		{
		}

		/// <summary>
		/// The source is subscribed first, and the contact is then passed to Constructor rather
		/// than to a base constructor.
		/// </summary>
		public LANCTEPresenceContactEntry( IUnassociatedContact AContact, IBcmDevicePresence APresenceSource )
		{
			// This monitors Changed for the IBcmDevicePresence interface.
			PresenceSource = APresenceSource;

			Constructor( AContact );
		}

		public LANCTEPresenceContactEntry()
		{ }
		#endregion
	}
	#endregion
}
