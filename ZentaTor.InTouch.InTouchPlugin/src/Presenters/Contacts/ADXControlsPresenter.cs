/*
 * Keeps one presenter per open Outlook explorer and inspector window, keyed by the window object,
 * and refreshes each one with the contact found in that window's selection or open item. The
 * constructor creates one explorer toolbar adapter, one inspector toolbar adapter and one
 * inspector ribbon adapter, and all presenters share them. Their click and populate events go to
 * the presenter of whichever window is active at that moment. Initialize must run before any
 * contact lookup, because it creates the lookup and the context menu presenter. On Outlook
 * versions other than 2003 it also hooks application-level context menu events; on 2003,
 * ExplorerAddCommandBars subscribes each explorer separately. ADXMenuPresenter fills the item
 * context menu and removes its popup again when that menu closes.
 */
using System;
using System.Collections.Generic;
using Office=Microsoft.Office.Core;
using Outlook = Microsoft.Office.Interop.Outlook;
using ZentaTor.BriraTia.Host;
using ZentaTor.BriraTia.Model;
using System.Runtime.InteropServices;
using ZentaTor.BriraTia.UI.Controls.Panel.PanelDocker;
using ZentaTor.BriraTia.LogUtils;
using Microsoft.Office.Interop.Outlook;
using ZentaTor.BriraTia.Model.Contacts;
using System.Windows.Forms;
using ZentaTor.InTouch.InTouchPlugin.Adapters;
using ZentaTor.InTouch.InTouchPlugin.Adapters.InTouchAdapters;
using ZentaTor.BriraTia.UI.Presenters.Contacts;

namespace ZentaTor.InTouch.InTouchPlugin.Presenters.Contacts
{
    using ZentaTor.BriraTia.UI.Controls.Panel.PanelDocker;
    using ZentaTor.BriraTia.UI.Presenters.Contacts.Actions;
    using ZentaTor.BriraTia.UI.Presenters.Contacts;

    public class ADXControlsPresenter
    {
        /// <summary>
        /// Host supplied to Initialize; every explorer, inspector and menu presenter created
        /// afterwards receives it.
        /// </summary>
        private IPhoneStarHost _model;
        private AddinModule _module;
    
        /// <summary>
        /// Created and connected only when the host is not Outlook 2003, and left null otherwise.
        /// </summary>
        private AppEvents_SinkHelper _appEventsSink;

        //ADD/EDIT/REMOVE menu is now managed by ADXMenuPresenter
        private ADXMenuPresenter _menuPresenter;

        /// <summary>
        /// Entries are added only in NewExplorer and removed only in ExplorerClosed, so a key
        /// exists exactly while its explorer is tracked.
        /// </summary>
        private OutlookExplorerDictionary<ExplorerToolbarPresenter> _explorerPresenters;
        /// <summary>
        /// Entries are added only in NewInspector and removed only in InspectorClosed.
        /// </summary>
        private OutlookInspectorDictionary<InspectorPresenter> _inspectorPresenters;

        /// <summary>
        /// These three adapters are single instances shared by every presenter, so their state,
        /// such as visibility, is global rather than per window.
        /// </summary>
        private InTouchExplorerToolbarAdapter _explorerToolbarAdapter;
        private InTouchRibbonAdapter _inspectorRibbonAdapter;
        private InTouchInspectorToolbarAdapter _inspectorToolbarAdapter;

        /// <summary>
        /// Created in Initialize, so any contact lookup before that call fails on a null reference.
        /// </summary>
        private ContactLookup _contactLookup;

        /// <summary>
        /// A non-null selection means the menu belongs to an explorer's items. A null selection
        /// means the active window must be inspected instead. The menu is populated even when the
        /// contact resolves to null.
        /// </summary>
        private void _HandleItemContextMenuDisplay(Office.CommandBar commandBar, Outlook.Selection selection)
        {
            // Initialize has not run yet, so there is no menu presenter to fill.
            if (_menuPresenter == null)
            {
                return;
            }

            try
            {
                IContact contact = null;

                if (selection != null)
                {
                    //window handles this menu
                    contact = _getContactFromSelection(selection);
                    // Releases the runtime callable wrapper for the selection passed in by the
                    // event, after the contact has been read from it.
                    if (Marshal.IsComObject(selection)) Marshal.ReleaseComObject(selection);
                }
                else
                {
                    //inspector handle the menu
                    object currentWindow = _module.OutlookApp.ActiveWindow();

                    // If the active window is neither an inspector nor an explorer, contact stays
                    // null.
                    if (currentWindow is Outlook.Inspector)
                    {
                        //Contact can be null
                        Outlook.Inspector insp = currentWindow as Outlook.Inspector;
                        contact = _getContactFromInspector(insp);
                    }
                    else if (currentWindow is Outlook.Explorer)
                    {
                        // contact can be null
                        Outlook.Explorer exp = currentWindow as Outlook.Explorer;
                        contact = _getContactFromExplorer(exp);
                    }
                }
                _menuPresenter.PopulateMenu(commandBar, contact);
            }
            catch (System.Exception ex)
            {
                // Logs any failure here instead of letting it escape from the Outlook event
                // callback.
                PanelDock.LogError("Exception in _appEventsSink_ItemContextMenuDisplay" + ex);
            }
        }

        void _HandleContextMenuClose(OlContextMenu contextMenu)
        {
            // Closing any other context menu leaves the inserted popup alone.
            if (contextMenu != OlContextMenu.olItemContextMenu)
            {   //only do this for the item context menu
                return;
            }
            // Removes the popup that was added while the menu was displayed and forgets the cached
            // command bar.
            _menuPresenter.DeleteItems();
        }

        void _handleExplorerToolbarButtonClick(object sender, EventArgs e)
        {
            try
            {
                // The presenter is chosen by the active explorer, not by the window that owns the
                // button. Any exception from the lookup or the action is logged and not rethrown.
                _explorerPresenters[_module.OutlookApp.ActiveExplorer()].HandleButtonClick(sender as OutlookToolbarButtonAdapter);
            }
            catch (System.Exception ex)
            {
                ApplicationLog<InTouchAddinLogCategories>.WriteEntry("Unhandled exception when invoking an Explorer Toolbar Action: " + ex, LogDetailLevel.Basic, InTouchAddinLogCategories.SystemError, (int)InTouchEventId.RuntimeErrorId, System.Diagnostics.EventLogEntryType.Error);
            }
        }

        void _handleRibbonPopulateMenu(object sender, InTouchPopulateRibbonMenuArgs e)
        {
            try
            {
                // The presenter is resolved through the active inspector, since the shared ribbon
                // adapter cannot tell which window raised the event.
                _inspectorPresenters[_module.OutlookApp.ActiveInspector()].UpdateRibbonMenu(sender as OutlookRibbonMenuAdapter, e);
            }
            catch (System.Exception ex)
            {
                ApplicationLog<InTouchAddinLogCategories>.WriteEntry("Unhandled exception when populating an inspector ribbon menu: " + ex, LogDetailLevel.Basic, InTouchAddinLogCategories.SystemError, (int)InTouchEventId.RuntimeErrorId, System.Diagnostics.EventLogEntryType.Error);
            }
        }

        void _handleInspectorToolbarButtonClick(object sender, EventArgs e)
        {
            try
            {
                // Works the same way as the explorer handler above, but keyed by the active
                // inspector.
                _inspectorPresenters[_module.OutlookApp.ActiveInspector()].HandleButtonClick(sender as OutlookToolbarButtonAdapter);
            }
            catch (System.Exception ex)
            {
                ApplicationLog<InTouchAddinLogCategories>.WriteEntry("Unhandled exception when invoking an Inspector Toolbar Action: " + ex, LogDetailLevel.Basic, InTouchAddinLogCategories.SystemError, (int)InTouchEventId.RuntimeErrorId, System.Diagnostics.EventLogEntryType.Error);
            }
        }

        /// <summary>
        /// Besides returning the contact, this shows or hides the shared ribbon and toolbar
        /// adapters. Their visibility therefore follows whichever inspector was queried last.
        /// </summary>
        private IContact _getContactFromInspector(Outlook.Inspector inspector)
        {
            IContact contact = null;
            
            object item  = inspector.CurrentItem;
            try
            {
                contact = _contactLookup.Lookup(item);
                _inspectorRibbonAdapter.Visible = contact != null;
                _inspectorToolbarAdapter.Visible = contact != null;
            }
            finally
            {
                try
                {
                    // Clears only the local reference to the current item.
                    item = null;
                }
                catch (System.Exception ex)
                {
                    InTouchApplicationLog.WriteEntry("Error releasing inspector item: " + ex, 
                        LogDetailLevel.Verbose, InTouchLogCategory.ADXControlsPresenter, 
                        InTouchEventIdOperation.Failure, System.Diagnostics.EventLogEntryType.Error);
                }
            }
            return contact;
        }

        private IContact _getContactFromExplorer(Outlook.Explorer explorer)
        {
            IContact contact = null;
            Outlook.Selection current_selection = null;
            try
            {
                try
                {
                    // Any failure reading Selection is treated as no selection, which yields a
                    // null contact.
                    current_selection = explorer.Selection;
                }
                catch
                {
                    current_selection = null;
                }

                contact = _getContactFromSelection(current_selection);
            }
            finally
            {
                // Runs in finally so the selection wrapper is released even if the contact lookup
                // throws.
                if (current_selection != null)
                {
                    if (Marshal.IsComObject(current_selection)) Marshal.ReleaseComObject(current_selection);
                }
            }

            return contact;
        }

        private IContact _getContactFromSelection(Outlook.Selection current_selection)
        {
            IContact contact = null;
            if (current_selection != null)
            {
                // Only a selection of exactly one item resolves a contact. For example, 0 or 3
                // selected items both give null. Outlook collections are 1-based, so Item(1) is
                // the single item.
                if (current_selection.Count == 1)
                {
                    object element = current_selection.Item(1);
                    contact = _contactLookup.Lookup(element);
                    // Released right after the lookup, so the returned contact must not depend on
                    // this wrapper staying alive.
                    if (Marshal.IsComObject(element)) Marshal.ReleaseComObject(element);
                }
            }

            return contact;
        }

        #region InspectorMethods
        /// <summary>
        /// Repeated calls for an inspector that is already tracked do nothing. The first call
        /// resolves the contact, which also sets adapter visibility, then builds the presenter and
        /// updates it.
        /// </summary>
        public void NewInspector(Outlook.Inspector inspector)
        {
            if (!_inspectorPresenters.ContainsKey(inspector))
            {
                IContact contactFromInspector = _getContactFromInspector(inspector);
                InspectorPresenter inspPresenter = new InspectorPresenter(_model, inspector, _inspectorRibbonAdapter, _inspectorToolbarAdapter);
                inspPresenter.Update(contactFromInspector);  
                _inspectorPresenters.Add(inspector, inspPresenter);
            }

        }

        /// <summary>
        /// Inspectors that were never registered through NewInspector are ignored.
        /// </summary>
        public void InspectorActivate(Outlook.Inspector inspector)
        {
            if (_inspectorPresenters.ContainsKey(inspector))
            {
                IContact contactFromInspector = _getContactFromInspector(inspector);
                InspectorPresenter inspPresenter = _inspectorPresenters[inspector];
                inspPresenter.Update(contactFromInspector);
            }
        }

        public void InspectorClosed(Outlook.Inspector inspector)
        {
            if (_inspectorPresenters.ContainsKey(inspector))
            {
                InspectorPresenter inspPresenter = _inspectorPresenters[inspector];
                // Removed from the dictionary before disposal, so later lookups never reach a
                // disposed presenter.
                _inspectorPresenters.Remove(inspector);
                inspPresenter.Dispose();
            }
        }
#endregion

        #region ExplorerMethods
        public void NewExplorer(Outlook.Explorer explorer)
        {   
            //we only want to create a new explorer if the window isn't already open
            //just reactivated
            if (!_explorerPresenters.ContainsKey(explorer))
            {
                IContact contactFromExplorer = _getContactFromExplorer(explorer);
                ExplorerToolbarPresenter explPresenter = new ExplorerToolbarPresenter(_model, _explorerToolbarAdapter, explorer);
                explPresenter.Update(contactFromExplorer);

                _explorerPresenters.Add(explorer, explPresenter);
            }

            // Every tracked explorer's telephony section is refreshed, not only the one just
            // added.
            foreach (ExplorerToolbarPresenter explPresenter in this._explorerPresenters.Values)
            {
                explPresenter.UpdateTelephonyToolbarSection();
            }
        }

        public void SelectionChange(Outlook.Explorer explorer)
        {
            try
            {
                // Any exception here, including from reading the command bars, is caught and
                // logged below.
                Office.CommandBar contextPopup = Outlook2003ContextPopup.TryToFindContextPopup(explorer.CommandBars);

                // Outlook sends events when a context popup has been closed, and by then the command bars have been cleaned,
                // we can not update the new popup because this event is on the new popup.
                // The only way we have to know if the event is for the new popup is checking the visible status, because it shouldn't
                // be visible until after it was created.
                if (contextPopup != null && contextPopup.Visible)
                {
                    return;
                }

                //we want to use a dictionary method here as well to assure the window already
                //exists
                if (_explorerPresenters.ContainsKey(explorer))
                {
                    IContact contactFromExplorer = _getContactFromExplorer(explorer);
                    ExplorerToolbarPresenter explPresenter = _explorerPresenters[explorer];
                    explPresenter.Update(contactFromExplorer);
                }
            }
            catch (System.Exception ex)
            {
                InTouchApplicationLog.WriteEntry("Error in SelectionChange: " + ex,
                        LogDetailLevel.Basic, InTouchLogCategory.ADXControlsPresenter,
                        InTouchEventIdOperation.Failure, System.Diagnostics.EventLogEntryType.Error);
            }
        }

        /// <summary>
        /// Returns true only when the explorer removed was the last one tracked. An untracked
        /// explorer, or remaining explorers, give false.
        /// </summary>
        public bool ExplorerClosed(Outlook.Explorer AExplorer)
        {   
            //let the window clean itself

            //if it is not closed any other explorers will retain their presenter
            
            if (_explorerPresenters.ContainsKey(AExplorer))
            {
                ExplorerToolbarPresenter explPresenter = _explorerPresenters[AExplorer];
                // A new delegate over the same method and target compares equal to the one created
                // in ExplorerAddCommandBars, so it can be used to unsubscribe that handler.
                explPresenter.UnsubscribeContextMenu(new ItemContextMenu2007Delegate(_HandleItemContextMenuDisplay));
                explPresenter.Dispose();

                _explorerPresenters.Remove(AExplorer);

                // With no explorers left, no remaining window needs refreshing.
                if (_explorerPresenters.Count == 0)
                {
                    return true;
                }

                if (_module.OutlookApp != null)
                {
                    Outlook.Explorer newActiveEx = _module.OutlookApp.ActiveExplorer();
                    if (newActiveEx != null)
                    {
                        // Refreshes the explorer that became active so its toolbar matches that
                        // explorer's own selection.
                        SelectionChange(newActiveEx);
                    }
                }

            }
            return false;
        }
        #endregion
        /// <summary>
        /// Must follow the constructor, because it reads _module for the Outlook version. Throws
        /// NullReferenceException for a null model.
        /// </summary>
        public void Initialize(IPhoneStarHost model)
        {
            if (model == null)
            {
                throw new NullReferenceException();
            }

            _model = model;
            _menuPresenter = new ADXMenuPresenter(model);
            _menuPresenter.IsOutlook2003 = _module.IsOutlook2003;

            _contactLookup = new ContactLookup(model);

            // On Outlook 2003 these events are not used; context menus are hooked per explorer in
            // ExplorerAddCommandBars.
            if (!_module.IsOutlook2003)
            {
                //Added the Appl Event Helper
                _appEventsSink = new AppEvents_SinkHelper();

                _appEventsSink.ConnectTo(_module.OutlookApp);
                _appEventsSink.ItemContextMenuDisplay += new ItemContextMenu2007Delegate(this._HandleItemContextMenuDisplay);
                _appEventsSink.ContextMenuClose += new ContextMenuCloseDelegate(this._HandleContextMenuClose);
            }
        }

        /// <summary>
        /// Throws NullReferenceException for a null module. Adapter events are wired here, before
        /// Initialize, so a click that arrives early reaches the handlers with only _module set.
        /// </summary>
        public ADXControlsPresenter(AddinModule module)
        {
            if (module == null)
            {
                throw new NullReferenceException();
            }
            _module = module;

            _explorerPresenters = new OutlookExplorerDictionary<ExplorerToolbarPresenter>();
            _inspectorPresenters = new OutlookInspectorDictionary<InspectorPresenter>();

            _explorerToolbarAdapter = new InTouchExplorerToolbarAdapter(_module);
            _explorerToolbarAdapter.ToolbarButtonClick += new EventHandler(_handleExplorerToolbarButtonClick);

            _inspectorToolbarAdapter = new InTouchInspectorToolbarAdapter(_module);
            _inspectorToolbarAdapter.ToolbarButtonClick += new EventHandler(_handleInspectorToolbarButtonClick);

            _inspectorRibbonAdapter = new InTouchRibbonAdapter(_module);
            _inspectorRibbonAdapter.PopulateMenu += new EventHandler<InTouchPopulateRibbonMenuArgs>(_handleRibbonPopulateMenu);
        }

        /// <summary>
        /// Does nothing unless the host is Outlook 2003. The explorer must already be registered by
        /// NewExplorer, because the dictionary indexer is used directly.
        /// </summary>
        internal void ExplorerAddCommandBars(Outlook.Explorer explorer)
        {
            if (_module.IsOutlook2003)
            {
                _explorerPresenters[explorer].SubscribeContextMenu(new ItemContextMenu2007Delegate(_HandleItemContextMenuDisplay));
            }


        }
    }

    public partial class ADXMenuPresenter
    {
        /// <summary>
        /// Host passed to the constructor, which rejects null.
        /// </summary>
        private IPhoneStarHost _model;

        // need to know a couple of gross OL2003 specific things
        public bool IsOutlook2003;

        #region public const string Control_Value declarations
        /// <summary>
        /// All context menu actions, keyed by control tag
        /// </summary>
        private Dictionary<string, ActionBase> _actions = new Dictionary<string, ActionBase>();
        /// <summary>
        /// source value for reading and populating the new menus - defaults to create
        /// </summary>
        private string _intouchMenuTag;

        /// <summary>
        /// Where to insert the new menu
        /// </summary>
        /// 
        private int _ItemToInsertBefore = 1;

        /// <summary>
        /// Where to insert the new menu
        /// </summary>
        /// 
        public int ItemToInsertBefore
        {
            get
            {
                return _ItemToInsertBefore;
            }
            // Assigning the current value always succeeds. Any change to a value other than 0 or
            // 1, for example 2, throws InTouchPluginException and leaves the field unchanged.
            set
            {
                if (_ItemToInsertBefore != value)
                {
                    if (value != 0 && value != 1)
                    {
                        throw new InTouchPluginException();
                    }
                    _ItemToInsertBefore = value;
                }
            }
        }

        /// <summary>
        /// Command bar cached while the context menu is open; DeleteItems() clears it.
        /// </summary>
        private Office.CommandBar _contextCommandBar;
        #endregion

        private void _handlePopupClick(Office.CommandBarButton Ctrl, ref bool CancelDefault)
        {
            try
            {
                // A tag with no registered action makes the dictionary indexer throw
                // KeyNotFoundException, which is caught and logged like any failure in the action.
                _actions[Ctrl.Tag].Invoke();
            }
            catch (System.Exception ex)
            {
                ApplicationLog<InTouchAddinLogCategories>.WriteEntry("An unhandled error occurred when invoking outlook context menu action: " + ex, LogDetailLevel.Basic, InTouchAddinLogCategories.SystemError, (int)InTouchEventId.RuntimeErrorId, System.Diagnostics.EventLogEntryType.Error);
            }
        }

        /// <summary>
        /// Throws NullReferenceException for a null model.
        /// </summary>
        public ADXMenuPresenter(IPhoneStarHost model)
        {
            if (model == null) 
            {
               throw new NullReferenceException();
            }
            _model = model;
        }

        /// <summary>
        /// Clears the cached bar even when nothing was found or deletion failed, so the next close
        /// does not touch a stale bar.
        /// </summary>
        internal void DeleteItems()
        {
            DeleteItems(this._contextCommandBar);
            _contextCommandBar = null;
        }

        internal void DeleteItems(Office.CommandBar ACommandBar)
        {
            if (ACommandBar != null)
            {
                if (_intouchMenuTag != null)
                {
                    try
                    {
                        Office.CommandBarControl result = null;
                        // Searches for a popup control carrying _intouchMenuTag, looking only at
                        // the bar's top-level controls; FindControl returns only the first match.
                        result = ACommandBar.FindControl(Office.MsoControlType.msoControlPopup, System.Reflection.Missing.Value, _intouchMenuTag, false, false);
                        if (result != null)
                        {
                            result.Delete(true); //recursive
                        }
                    }
                    catch
                    {
                        // Failures are logged and swallowed so closing the menu never throws back
                        // into Outlook.
                        PanelDock.LogError("error deleting InTouch context menu popup");
                    }
                }
            }
        }
    }

}
