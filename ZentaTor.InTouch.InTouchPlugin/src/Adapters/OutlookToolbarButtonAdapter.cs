/*
 * Wraps a classic Office command bar button for toolbar-based Outlook UI. The button exposes
 * caption, tooltip, enabled state, pressed state, visibility and image, and re-raises clicks as a
 * plain Click event. The constructor picks one of two ways to create the button. When the target
 * collection belongs to a connected command bar popup, it goes through the AddControl helper.
 * Otherwise it adds a temporary button directly. Kill and Resurrect only hide and show the button,
 * which lets the toolbar menu adapter reuse buttons instead of deleting them.
 */
using System;
using System.Drawing;
using AddinExpress.MSO;
using System.Runtime.CompilerServices;

namespace ZentaTor.InTouch.InTouchPlugin.Adapters
{
    /// <summary>
    /// Empty common base for the toolbar button and menu adapters; it defines no members.
    /// </summary>
    public abstract class OutlookToolbarControlAdapter
    {
    }
    
    public class OutlookToolbarButtonAdapter : OutlookToolbarControlAdapter
    {
        /// <summary>
        /// Set exactly once in the constructor, by whichever of the two creation branches runs.
        /// </summary>
        private AddinExpress.MSO.ADXCommandBarButton _button;

        /// <summary>
        /// Click is raised only while the button is visible, so a button hidden by Kill stays
        /// silent even if the host still fires its event.
        /// </summary>
        private void _handleButtonClick(object sender)
        {
            if (_button.Visible && Click != null)
            {
                Click(this, EventArgs.Empty);
            }
        }
        /// <summary>
        /// Kill and Resurrect only toggle visibility; the button stays in its collection and keeps
        /// its Click subscription.
        /// </summary>
        internal void Kill()
        {
            _button.Visible = false;
        }
        internal void Resurrect()
        {
            _button.Visible = true;
        }
        internal ADXCommandBarButton AdaptedObject 
        {
            get { return _button; }
        }
        public event EventHandler Click;
        /// <summary>
        /// Setting the caption also copies it into the tooltip, so set ToolTip afterwards if it
        /// must differ.
        /// </summary>
        public String Text
        {
            get
            {
                return _button.Caption;
            }
            set
            {
                _button.Caption = value;
                this.ToolTip=value;
            }
        }

        public Boolean Enabled
        {
            get
            {
                return _button.Enabled;
            }
            set
            {
                _button.Enabled = value;
            }
        }

        /// <summary>
        /// Down maps to the button state: true is msoButtonDown, false is msoButtonUp, and reading
        /// it is true only for msoButtonDown.
        /// </summary>
        public Boolean Down
        {
            get
            {
                return _button.State == AddinExpress.MSO.ADXMsoButtonState.msoButtonDown;
            }

            set
            {
                _button.State = value ? AddinExpress.MSO.ADXMsoButtonState.msoButtonDown : AddinExpress.MSO.ADXMsoButtonState.msoButtonUp;
            }
        }
        public Boolean Visible
        {
            get
            {
                return _button.Visible;
            }

            set
            {
                _button.Visible = value;
            }
        }
        /// <summary>
        /// A null image clears the image and switches to caption-only style. A real image gets a
        /// new one-image list and icon-and-caption style, so this also overrides the indicator
        /// subclass's icon-only style.
        /// </summary>
        public void SetImage(Image image)
        {
            if (image == null)
            {
                _button.Image = -1;
                _button.Style = AddinExpress.MSO.ADXMsoButtonStyle.msoButtonCaption;
            }
            else
            {
                // The image is passed by ref, so DownSample may replace it before it goes into the
                // list. Its return value becomes the transparent colour.
                _button.ImageTransparentColor = OutlookIconDownSampler.DownSample(ref image);
                _button.ImageList = new System.Windows.Forms.ImageList();
                _button.ImageList.Images.Add(image);
                _button.Image = 0;
                _button.Style = AddinExpress.MSO.ADXMsoButtonStyle.msoButtonIconAndCaption;
            }
        }
        public String ToolTip
        {
            get
            {
                return _button.TooltipText;
            }
            set
            {
                _button.TooltipText = value;
            }
        }
        
        /// <summary>
        /// Both arguments are required; either being null throws before anything is created.
        /// </summary>
        public OutlookToolbarButtonAdapter(AddinExpress.MSO.ADXAddinModule module, AddinExpress.MSO.ADXBaseControlCollection controls)
        {
            if (module == null || controls == null)
            {
                throw new NullReferenceException();
            }
            // True only when the collection is a popup's control collection and that popup is an
            // ADXCommandBarPopup that reports IsConnected.
            Boolean isToolbarPopup = false;
            AddinExpress.MSO.ADXCommandBarPopupControlCollection popupControls = controls as AddinExpress.MSO.ADXCommandBarPopupControlCollection;
            if (popupControls != null)
            {
                AddinExpress.MSO.ADXCommandBarPopup ownerPopup = popupControls.Owner as AddinExpress.MSO.ADXCommandBarPopup;
                if (ownerPopup != null)
                {
                    isToolbarPopup = ownerPopup.IsConnected;
                }
            } 
            // For a plain collection, or a popup that is not connected, the button is built here
            // and added directly. Its control tag and Temporary flag are set only after it has
            // been added.
            if (!isToolbarPopup)
            {
                
                AddinExpress.MSO.ADXCommandBarButton temporaryButton = new AddinExpress.MSO.ADXCommandBarButton(module.GetContainer());
                controls.Add(temporaryButton);
                temporaryButton.ControlTag = Guid.NewGuid().ToString();
                temporaryButton.Temporary = true;
                
                temporaryButton.Click += _handleButtonClick;
                this._button = temporaryButton;
            }
            else
            {
                // For a connected popup, the helper adds the button under a new GUID tag with
                // caption "item", position 0, no group separator, temporary, and with the click
                // handler attached.
                this._button =
                (AddinExpress.MSO.ADXCommandBarButton)AddControl(controls, typeof(AddinExpress.MSO.ADXCommandBarButton),
                                                                    "item", Guid.NewGuid().ToString(), 0, false,
                                                                    new AddinExpress.MSO.ADXClick_EventHandler(_handleButtonClick), true);
            }
        }

        /// <summary>
        /// Returns null for a null collection. Otherwise it adds a control of ctrlType under
        /// controlTag, sets BeginGroup and Caption, and attaches eventHandler to the event that
        /// matches the type. The type is chosen by the simple type name, so only the listed ADX
        /// types get a handler.
        /// </summary>
        private AddinExpress.MSO.ADXCommandBarControl AddControl(
            AddinExpress.MSO.ADXBaseControlCollection collection,
            Type ctrlType, string caption, string controlTag, int before, bool beginGroup,
            object eventHandler, bool temporary)
        {
            AddinExpress.MSO.ADXCommandBarControl control = null;
            if (collection == null)
                return null;
            // Before adding, any existing control with the same tag loses this handler, so the
            // same handler is not attached twice.
            if (eventHandler != null)
            {
                control = collection.GetControlByControlTag(controlTag, false);
                if (control != null)
                {
                    switch (ctrlType.Name)
                    {
                        case "ADXCommandBarButton":
                            control.AsButton.Click -= eventHandler as AddinExpress.MSO.ADXClick_EventHandler;
                            break;
                        case "ADXCommandBarComboBox":
                            control.AsComboBox.Change -= eventHandler as AddinExpress.MSO.ADXChange_EventHandler;
                            break;
                        case "ADXCommandBarDropDownList":
                            control.AsDropDownList.Change -= eventHandler as AddinExpress.MSO.ADXChange_EventHandler;
                            break;
                        case "ADXCommandBarEdit":
                            control.AsEdit.Change -= eventHandler as AddinExpress.MSO.ADXChange_EventHandler;
                            break;
                    }
                }
            }
            // The new control is always added, whether or not a control with this tag was found
            // above.
            control = collection.Add(ctrlType, controlTag, 1, before, temporary);
            control.BeginGroup = beginGroup;
            control.Caption = caption;
            // Buttons are forced to caption-only style and wired to Click. Combo boxes, drop-down
            // lists and edits are wired to Change. Popups get no handler.
            switch (ctrlType.Name)
            {
                case "ADXCommandBarPopup":
                    break;
                case "ADXCommandBarButton":
                    control.AsButton.Style = AddinExpress.MSO.ADXMsoButtonStyle.msoButtonCaption;
                    if (eventHandler != null)
                        control.AsButton.Click += eventHandler as AddinExpress.MSO.ADXClick_EventHandler;
                    break;
                case "ADXCommandBarComboBox":
                    if (eventHandler != null)
                        control.AsComboBox.Change += eventHandler as AddinExpress.MSO.ADXChange_EventHandler;
                    break;
                case "ADXCommandBarDropDownList":
                    if (eventHandler != null)
                        control.AsDropDownList.Change += eventHandler as AddinExpress.MSO.ADXChange_EventHandler;
                    break;
                case "ADXCommandBarEdit":
                    if (eventHandler != null)
                        control.AsEdit.Change += eventHandler as AddinExpress.MSO.ADXChange_EventHandler;
                    break;
            }
            return control;
        }
    }
}
