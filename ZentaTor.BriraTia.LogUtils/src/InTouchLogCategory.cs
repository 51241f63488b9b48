/*
 * Gives each log category a 16-bit number: seven deprecated slots take 0 to 6, and forty active
 * categories follow from 7 to 46. A block of alias names then reuses those values, so other code
 * can name a category its own way without adding any new number. Each alias is defined by a member
 * name, so it keeps its target's value.
 */
using System;

namespace ZentaTor.BriraTia.LogUtils
{
    /// <summary>
    /// Values come from declaration order, so inserting a member above the end shifts every later
    /// value; a member added before Host would move Host from 8 to 9.
    /// </summary>
    [EventLogCategory]
    public enum InTouchLogCategory : Int16
    {
        #region Deprecated
        /// <summary>
        /// These seven hold positions 0 to 6, which puts the first active category, Conf, at 7.
        /// </summary>
        Deprecated_Category_1,
        Deprecated_Category_2,
        Deprecated_Category_3,
        Deprecated_Category_4,
        Deprecated_Category_5,
        Deprecated_Category_6,
        Deprecated_Category_7,
        #endregion
        #region Active
        Conf,
        Host,
        Lang,
        Lang_missing_nondefault_string,
        Utils,
        Utils_multiTimer,
        UI,
        UI_presenters,
        UI_views,
        UI_controls,
        Model,
        Model_contact,
        Model_contact_provider,
        Model_facility,
        Model_service,
        Model_missed_calls_provider,
        Outlook,
        Outlook_service,
        Outlook_contact_provider,
        Outlook_facility,
        Skype,
        Skype_service,
        Skype_contact_provider,
        Skype_facility,
        LanCte,
        LanCte_service,
        LanCte_contact_provider,
        LanCte_facility,
        MSN,
        MSN_service,
        MSN_contact_provider,
        MSN_facility,
        SMS,
        SMS_service,
        SMS_contact_provider,
        SMS_facility,
        Plugin,
        Plugin_uncaught_model_exception,
        Plugin_addin_error,
        /// <summary>
        /// This is the last active value, 46; new members placed after it leave all earlier numbers
        /// unchanged.
        /// </summary>
        Outlook_calendar_mining,
        #endregion
        #region Other names the parts use for these categories
        UC_PhoneStar_Configuration = Conf, InTouchHost = Host, Localization = Lang, LanguageLoad = Lang, TAPI_Utility = Utils,
        UserInterface = UI, UserInterfaceCategory = UI, UIFramework = UI, Application = UI, Main = UI, PhoneStar = UI,
        INTOUCH_PLUGIN_CONTACTLIST = UI, Calls = UI, Telephony = UI, GuiPresenterDataError = UI_presenters,
        Call = Model, System = Model, Contacts = Model_contact, DialingTranslation = Model_contact,
        ContactProvider = Model_contact_provider, ContactTreeLoader = Model_contact_provider, Services = Model_service,
        Administration = Outlook, Data = Outlook, OutlookPhoneStarPlugIn = Outlook, OutlookEngine = Outlook_service,
        OutlookMessageStore = Outlook_service, OutlookMailHandler = Outlook_facility, Calendar = Outlook_calendar_mining,
        OutlookContactsModel = Outlook_contact_provider,
        /// <summary>
        /// Generic names such as Service and Contact resolve to LanCte members rather than Model
        /// ones, so Service equals LanCte_service, 32.
        /// </summary>
        LACTE = LanCte, General = LanCte, Service = LanCte_service, Contact = LanCte_contact_provider,
        TelephonyFacility = LanCte_facility, Telephony_Call = LanCte_facility, UiActionSourceLANCTE = LanCte_facility,
        MSN_Noncritical_error = MSN, iteMSNService = MSN_service, MSN_Startups_and_teardowns = MSN_service,
        AddIn = Plugin, ADXControlsPresenter = Plugin, EventSink = Plugin, Inbound = Plugin, OutlookContacts = Plugin,
        #endregion
    }
}
