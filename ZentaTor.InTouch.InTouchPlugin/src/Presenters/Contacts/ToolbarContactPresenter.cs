/*
 * Keeps an Outlook command bar in step with the contact behind the item that is currently shown.
 * UpdateContact gets the item from the subclass, derives a contact ID and toolbar visibility from
 * the item's type, and passes the ID to DoLookupContact. When DoContactUpdated is called, the
 * toolbar is rebuilt. A rebuild wraps DoUpdateToolbar in the adapter's BeforeUpdate and
 * AfterUpdate calls and refills the action map that links each menu button to its action. For
 * appointments, the ID, name and number come from the item's named properties, and a successful
 * read marks the item as a callback.
 */
using System;
using System.Runtime.InteropServices;
using System.Collections.Generic;

using ZentaTor.InTouch.InTouchPlugin.Adapters;
using ZentaTor.BriraTia.Host;
using ZentaTor.BriraTia.Model.Contacts;
using ZentaTor.BriraTia.Model.Facilities;
using ZentaTor.BriraTia.UI.Presenters.Contacts.Actions;

using AddinExpress.MSO;
using Office = Microsoft.Office.Core;
using Outlook = Microsoft.Office.Interop.Outlook;

namespace ZentaTor.InTouch.InTouchPlugin.Presenters.Contacts {
  abstract class ToolbarContactPresenter<T, U> : AddInExpressContactPresenter where T : OutlookToolbarAdapter<U> where U : ADXCommandBar {
    private T _toolbar;
    private bool _ShowToolbar = true;
    private string _ContactID = "";
    private string _ContactNumber = "";
    private string _ContactName = "";
    private bool _IsCallback;

    public ToolbarContactPresenter(IPhoneStarHost model, T toolbar)
      : base(model) {
      _toolbar = toolbar;
    }

    protected abstract Office.CommandBars GetCommandBars();
    protected abstract object GetItem();

    protected bool ShowToolbar {
      get {
        // Reads go through the virtual GetShowToolbar so a subclass can override the stored flag,
        // while the setter only stores it.
        return GetShowToolbar();
      }
      set {
        _ShowToolbar = value;
      }
    }

    protected virtual bool GetShowToolbar() {
      return _ShowToolbar;
    }

    protected string ContactID {
      get {
        return _ContactID;
      }
    }

    protected string ContactNumber {
      get {
        return _ContactNumber;
      }
    }

    protected string ContactName {
      get {
        return _ContactName;
      }
    }

    protected T Toolbar {
      get {
        return _toolbar;
      }
    }

    /// <summary>
    /// For a callback appointment, the name read from the item takes the place of the base class
    /// default.
    /// </summary>
    protected override string GetDefaultContactName() {
      if (_IsCallback)
        return _ContactName;
      else
        return base.GetDefaultContactName();
    }

    private void _UpdateToolbar() {
      // BeforeUpdate receives the subclass's command bars before any button is changed, and
      // AfterUpdate runs only after the whole rebuild has finished.
      _toolbar.BeforeUpdate(GetCommandBars());
      DoUpdateToolbar();
      _toolbar.AfterUpdate();
    }

    protected virtual void DoUpdateToolbar() {
      // The map is cleared first so that buttons from an earlier build do not keep stale actions.
      _actionMap.Clear();

      _toolbar.Visible = ShowToolbar;
      OutlookToolbarButtonAdapter parentButton = (_toolbar[0] as OutlookToolbarButtonAdapter);
      parentButton.Text = DisplayName;
      parentButton.ToolTip = DisplayName;
      foreach (FacilityType facility in Enum.GetValues(typeof(FacilityType))) {
        // Each facility's menu sits at toolbar index (int)facility + 4, so a facility with value 0
        // uses slot 4; slot 0 holds the parent button.
        OutlookToolbarMenuAdapter menu = (_toolbar[(int)facility + 4] as OutlookToolbarMenuAdapter);
        menu.Text = _lang[facility.ToString()];
        menu.Hint = menu.Text;


        List<ActionBase> facActions = GetListByFacility(facility);
        // The item count is capped at MaxItemCount and is 0 when there is no list. For example, 5
        // actions with a limit of 3 show only the first 3, and a null list is never indexed.
        int itemCount = Math.Min(menu.MaxItemCount, (facActions != null) ? facActions.Count : 0);
        int count = 0;
        foreach (OutlookToolbarButtonAdapter button in menu.CreateMenuItems(itemCount)) {
          ActionBase a = facActions[count];
          button.Text = a.LocalizedDescription;
          button.ToolTip = a.LocalizedDescription;
          _actionMap.Add(button, a);
          ++count;
        }
      }
}

    protected string GetContactIDFromItem() {
      object item = GetItem();
      if (item != null) {
        // The callback flag is reset before dispatch, so only a successful appointment read can
        // set it.
        _IsCallback = false;
        if (item is Outlook.MailItem)
          _ContactID = GetContactIDFromItem(item as Outlook.MailItem);
        else if (item is Outlook.ContactItem)
          _ContactID = GetContactIDFromItem(item as Outlook.ContactItem);
        else if (item is Outlook.AppointmentItem)
          _ContactID = GetContactIDFromItem(item as Outlook.AppointmentItem);
        else {
          _ContactID = "";
          // Item types that are not handled hide the toolbar.
          ShowToolbar = false;
        }
        // The item's wrapper is released only after the overload has finished reading from it.
        Marshal.ReleaseComObject(item);
      } else
        _ContactID = "";
      return _ContactID;
    }

    /// <summary>
    /// Mail items show the toolbar but give an empty ID.
    /// </summary>
    protected string GetContactIDFromItem(Outlook.MailItem mailItem) {
      ShowToolbar = true;
      return "";
    }

    protected string GetContactIDFromItem(Outlook.ContactItem contactItem) {
      ShowToolbar = true;
      return contactItem.EntryID;
    }

    protected string GetContactIDFromItem(Outlook.AppointmentItem appointmentItem) {
      // The out parameters write straight into the fields, so the name and number are replaced
      // even when the read fails. The toolbar is shown only for a callback.
      _IsCallback = InTouchContactIDRetriever.GetContactIDFromAppointment(appointmentItem, out _ContactID, out _ContactName, out _ContactNumber);
      ShowToolbar = _IsCallback;
      return _ContactID;
    }

    public void UpdateContact() {
      DoLookupContact(GetContactIDFromItem(), "");
    }

    protected override void DoContactUpdated(IContact old_contact, IContact new_contact) {
      _UpdateToolbar();
    }

    public void UpdateToolbar() {
      _UpdateToolbar();
    }
  }
}
