/*
 * Base for presenters that turn a set of presence entries into an image and a hint. Callers
 * bracket each change: BeginPresenceUpdate opens an empty batch, entries are added through
 * Updates, and EndPresenceUpdate computes the hint, hands the old and new entries to the subclass,
 * then makes the batch the current set. Consumes reports whether an entry's runtime type
 * implements or derives from any type the subclass lists.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using ZentaTor.BriraTia.Host;
using ZentaTor.BriraTia.Model.Contacts;
using ZentaTor.BriraTia.UI.Error;
using ZentaTor.BriraTia.UI.Presenters.Contacts.Events;

namespace ZentaTor.BriraTia.UI.Presenters.Contacts
{
	public abstract class PresencePresenter
	{
		private List<Type>												_consumableInterfaces					= 
																			new List<Type>();
		private List<IContactEntry>										_presenceUpdate;

		private string													_hintText;
		private List<IContactEntry>										_currentPresenceEntries					=
																			new List<IContactEntry>();

		public IEnumerable<IContactEntry>								CurrentPresenceEntries					{ get { return _currentPresenceEntries; } }

		public event EventHandler<UpdatePresenceEventArgs>				PresenceImageUpdated;

		public string													Hint									{ get { return _hintText; } }

		/// <summary>
		/// Null outside a BeginPresenceUpdate/EndPresenceUpdate pair.
		/// </summary>
		public ICollection<IContactEntry>								Updates									{ get { return _presenceUpdate; } }

		public PresencePresenter()
		{
			// The abstract method is called from the base constructor, so the override runs before
			// the derived constructor body and cannot rely on fields that body sets.
			_consumableInterfaces.AddRange(OnGetConsumableInterfaces());
		}

		protected abstract Type[]										OnGetConsumableInterfaces();

		protected abstract void											OnUpdatePresence(IContactEntry[] old_presence, IContactEntry[] new_presence);

		public abstract Size												PresenceImageSize						{ get; }

		public abstract Image											PresenceImage							{ get; }

		protected virtual void											FirePresenceImageUpdated(Image old_image, Image new_image)
		{
			if (PresenceImageUpdated != null)
				PresenceImageUpdated(this, new UpdatePresenceEventArgs(old_image, new_image));
		}

		public void													BeginPresenceUpdate()
		{
			// A second Begin without an End throws instead of discarding the open batch.
			if (_presenceUpdate != null)
				throw new InTouchUiException("EndPresenceUpdate must be called first!");

			_presenceUpdate												= new List<IContactEntry>();
		}

		public void													EndPresenceUpdate()
		{
			if (_presenceUpdate == null)
				throw new InTouchUiException("BeginPresenceUpdate must be called first!");

			// The hint is computed before OnUpdatePresence, so the subclass already sees the new
			// Hint.
			_hintText													= GetHintText(_presenceUpdate.ToArray());
			// The current set is copied before it is replaced, so the subclass receives both the
			// old and the new entries.
			OnUpdatePresence(_currentPresenceEntries.ToArray(), _presenceUpdate.ToArray());

			_currentPresenceEntries.Clear();
			_currentPresenceEntries.AddRange(_presenceUpdate);

			// Resetting to null closes the batch and allows the next BeginPresenceUpdate.
			_presenceUpdate												= null;
		}

		public abstract string											GetHintText();

		protected abstract string										GetHintText(IEnumerable<IContactEntry> new_presence);

		public virtual void											HookTimerEvents()
		{
		}

		public virtual void											UnhookTimerEvents()
		{
		}

		public bool	Consumes(IContactEntry entry)
		{
			bool	retVal				= false;
			Type    presenceEntryType	= entry.GetType();

			foreach (Type t in _consumableInterfaces)
			{
				if (t.IsAssignableFrom(presenceEntryType))
				{
					retVal				= true;
					break;
				}
			}

			return retVal;
		}
	}
}
