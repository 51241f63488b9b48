/*
 * Base class for contact actions. It stores either a facility and contact-entry pair or a single
 * contact, and exposes them to subclasses. Each subclass supplies Invoke and its localized
 * description. Which constructor is used decides which fields are set; the fields not set by that
 * constructor stay null.
 */
namespace ZentaTor.BriraTia.UI.Presenters.Contacts.Actions {
	using Localization;
	using LANCTE.Telephony;
	using LANCTE.Telephony.Events;
	using Model.Contacts;
	using Model.Facilities;
	using Outlook.Email;
	using Outlook.Scheduler;
	using Skype.Telephony;
	using Skype.IM;
	using MSN.IM;
	using MSN.Telephony;
	using Host;
	using System;
	using System.Windows.Forms;
	using UI.Controls.Calls;
	using UI.Dialogs;
	using Utils.Timers;

    //abstract class
    public abstract class ActionBase : IAction {
        // fields
        private IFacility _facility;
        private IContactEntry _contactEntry;
        private IContact _contact;
        
        // methods
        // May not return null
        protected abstract string OnGetLocalizedActionDescription();
        // May not return null
        public abstract void Invoke();


	protected ILanguage Lang {
            get {
                // Read on every access, so a change of current language shows up in the next
                // description without rebuilding the action.
                return LanguageManager.Instance.CurrentLanguage;
            }
        }

        // methods - properties
        protected IFacility Facility { 
			get { 
				return _facility; 
			} 
		}

        protected IContactEntry ContactEntry { 
			get { 
				return _contactEntry; 
			} 
		}

        protected IContact Contact { 
			get { 
				return _contact; 
			} 
		}
        
        // properties
        public string LocalizedDescription {
            get {
                // Calls the subclass hook on every read; nothing is cached here.
                return OnGetLocalizedActionDescription();
            }
        }
        
        // ctors
        public ActionBase(ModelActionPair action_pair) {
            // A pair without a facility raises NullReferenceException. ContactEntry is copied
            // without a check and may be null, and Contact stays null on this path.
            if (action_pair.Facility == null)
                throw new NullReferenceException();
            _facility = action_pair.Facility;
            _contactEntry = action_pair.ContactEntry;
        }

		public ActionBase(IContact contact) {
			// This path leaves Facility and ContactEntry null, so subclasses built this way can
			// rely only on Contact.
			if(contact == null)
				throw new ArgumentNullException();
			_contact = contact;
		}
    }
}
