using System;
using Office = Microsoft.Office.Core;
using ZentaTor.Localization;
using ZentaTor.BriraTia.Host;
using ZentaTor.BriraTia.Model.Contacts;
using ZentaTor.BriraTia.Model.Facilities;
using ZentaTor.BriraTia.UI.Controls.ImageMaps;
using ZentaTor.BriraTia.UI.Presenters.Contacts.Actions;

namespace ZentaTor.InTouch.InTouchPlugin.Presenters.Contacts
{
    public partial class ADXMenuPresenter
    {
        /// <summary>
        /// Adds an InTouch popup for the contact to the item context menu, with one button per
        /// available action, in FacilityType order. Outlook 2003 keeps its context bar between
        /// showings and raises no close event, so the earlier popup is removed first there.
        /// </summary>
        public void PopulateMenu(Office.CommandBar ACommandBar, IContact AContact)
        {
            if (IsOutlook2003)
            {
                DeleteItems(ACommandBar);
            }
            _contextCommandBar = ACommandBar;
            _actions.Clear();

            if (ACommandBar == null || AContact == null)
            {
                return;
            }

            Office.CommandBarPopup popup = ToolbarHelper.CreatePopup(ACommandBar.Controls,
                LanguageManager.Instance.CurrentLanguage["In_Touch"], AContact.Name.DisplayName, _ItemToInsertBefore);
            _intouchMenuTag = popup.Tag;

            foreach (FacilityType type in Enum.GetValues(typeof(FacilityType)))
            {
                foreach (ModelActionPair pair in _model.HelperFunctions.GetAvailableActions(AContact, type))
                {
                    ActionBase action = ActionFactory.CreateAction(pair);
                    Office.CommandBarButton button = ToolbarHelper.CreateButton(popup.Controls, action.LocalizedDescription,
                        action.LocalizedDescription, InTouchImageMaps.Instance.GetImage(pair.Facility.Service.InternalServiceName),
                        _handlePopupClick);
                    _actions[button.Tag] = action;
                }
            }
        }
    }
}
