// Stands in for Add-in Express's ADXOutlookAppEvents (AddinExpress.MSO): the component that passes
// Outlook's explorer and inspector events to the add-in. The module raises them (ADXAddinModule.Fire*).
using System.ComponentModel;

namespace AddinExpress.MSO
{
    public delegate void ADXOlExplorer_EventHandler(object sender, object explorer);

    public delegate void ADXOlInspector_EventHandler(object sender, object inspector, string folderName);

    public class ADXOutlookAppEvents : Component
    {
        public ADXOutlookAppEvents()
        {
        }

        public ADXOutlookAppEvents(IContainer container)
        {
            container.Add(this);
        }

        public event ADXOlExplorer_EventHandler NewExplorer;
        public event ADXOlExplorer_EventHandler ExplorerSelectionChange;
        public event ADXOlExplorer_EventHandler ExplorerClose;
        public event ADXOlExplorer_EventHandler ExplorerAddCommandBars;
        public event ADXOlInspector_EventHandler NewInspector;
        public event ADXOlInspector_EventHandler InspectorActivate;
        public event ADXOlInspector_EventHandler InspectorClose;

        internal ADXOlExplorer_EventHandler NewExplorerHandler { get { return NewExplorer; } }
        internal ADXOlExplorer_EventHandler ExplorerSelectionChangeHandler { get { return ExplorerSelectionChange; } }
        internal ADXOlExplorer_EventHandler ExplorerCloseHandler { get { return ExplorerClose; } }
        internal ADXOlExplorer_EventHandler ExplorerAddCommandBarsHandler { get { return ExplorerAddCommandBars; } }
        internal ADXOlInspector_EventHandler NewInspectorHandler { get { return NewInspector; } }
        internal ADXOlInspector_EventHandler InspectorActivateHandler { get { return InspectorActivate; } }
        internal ADXOlInspector_EventHandler InspectorCloseHandler { get { return InspectorClose; } }

        /// <summary>
        /// These events fire only when code in this assembly calls these methods with a handler
        /// read from the matching property; nothing here listens to Outlook, whereas the library
        /// raises them from Outlook's own explorer and inspector events.
        /// </summary>
        internal void RaiseExplorer(ADXOlExplorer_EventHandler handler, object explorer)
        {
            if (handler != null)
            {
                handler(this, explorer);
            }
        }

        internal void RaiseInspector(ADXOlInspector_EventHandler handler, object inspector, string folderName)
        {
            if (handler != null)
            {
                handler(this, inspector, folderName);
            }
        }
    }
}
