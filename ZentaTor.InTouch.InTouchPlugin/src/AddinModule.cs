/*
 * The Add-in Express module that Outlook loads as this COM add-in. On construction it logs
 * unhandled exceptions, runs the designer setup and, outside design mode, hands itself to the
 * InTouch presenter singleton. Each Outlook explorer and inspector event from the ADX event object
 * is cast to the typed Outlook interop object and re-raised as a module event. It also exposes the
 * host Outlook application and its major version for callers that must tell older Outlook builds
 * apart.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using AddinExpress.MSO;
using Outlook = Microsoft.Office.Interop.Outlook;
using ZentaTor.BriraTia.LogUtils;
using System.Runtime.CompilerServices;
using System.Security.Permissions;

namespace ZentaTor.InTouch.InTouchPlugin
{
    [ProgId("InTouchPlugin.AddinModule"),
     Guid("1018908F-3340-4CED-B068-6A8CEA77A3EB")
    ]
    public class AddinModule : ADXAddinModule
    {
        
        /// <summary>
        /// The exception handler is attached first, so failures later in construction are also
        /// logged.
        /// </summary>
        public AddinModule()
        {
            AppDomain.CurrentDomain.UnhandledException += 
                new UnhandledExceptionEventHandler(CurrentDomain_UnhandledException);
            System.Windows.Forms.Application.EnableVisualStyles();
            InitializeComponent();
            // The presenter is given the module only at run time, never while a designer is
            // hosting the component.
            if (!DesignMode)
            {
                InTouchSystemPresenter.Instance.SetAddinModule(this);
            }

            DisplayAlerts = false;
        }

        /// <summary>
        /// Only logs the exception object as an Outlook-related error; it neither stops nor handles
        /// the failure.
        /// </summary>
        void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            InTouchApplicationLog.WriteTraceEntry
                ("CurrentDomain_UnhandledException: " + e.ExceptionObject, LogDetailLevel.Detail,
                InTouchLogCategory.Inbound, InTouchEventIdOperation.OutlookRelatedProblem,
                System.Diagnostics.EventLogEntryType.Error);
        }
        private IContainer components;

        #region Add-in Express automatic code
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.OutlookEvents = new AddinExpress.MSO.ADXOutlookAppEvents(this.components);
            // OutlookEvents
            this.OutlookEvents.InspectorActivate += new AddinExpress.MSO.ADXOlInspector_EventHandler(this._handleInspectorUpdate);
            this.OutlookEvents.NewInspector += new AddinExpress.MSO.ADXOlInspector_EventHandler(this._handleNewInspector);
            this.OutlookEvents.NewExplorer += new AddinExpress.MSO.ADXOlExplorer_EventHandler(this._handleNewExplorer);
            this.OutlookEvents.ExplorerSelectionChange += new AddinExpress.MSO.ADXOlExplorer_EventHandler(this._handleExplorerUpdate);
            this.OutlookEvents.InspectorClose += new AddinExpress.MSO.ADXOlInspector_EventHandler(this._handleInspectorClose);
            this.OutlookEvents.ExplorerClose += new AddinExpress.MSO.ADXOlExplorer_EventHandler(this._handleExplorerClose);
            this.OutlookEvents.ExplorerAddCommandBars += new AddinExpress.MSO.ADXOlExplorer_EventHandler(this._handleExplorerAddCommandBars);
            // AddinModule
            this.AddinName = "InTouch Plug-in v1.0";
            this.PageTitle = "InTouch Options";
            this.PageType = "ZentaTor.InTouch.InTouchPlugin.Options.InTouchOptions";
            this.RegisterForAllUsers = true;
            this.SupportedApps = AddinExpress.MSO.ADXOfficeHostApp.ohaOutlook;
        }

        /// <summary>
        /// Every forwarder below drops the folderName argument and casts the raw object to the
        /// Outlook interop type before wrapping it in event args.
        /// </summary>
        private void _handleNewInspector(object sender, object inspector, string folderName)
        {
            if (InspectorAdded != null)
            {
                InspectorAdded(this, new OutlookInspectorEventArgs((Outlook.Inspector)inspector));
            }
        }

        private void _handleInspectorUpdate(object sender, object inspector, string folderName)
        {
            if (InspectorActivated != null)
            {
                InspectorActivated(this, new OutlookInspectorEventArgs((Outlook.Inspector)inspector));
            }
        }

        private void _handleInspectorClose(object sender, object inspector, string folderName)
        {
            if (InspectorDisposed != null)
            {
                InspectorDisposed(this, new OutlookInspectorEventArgs((Outlook.Inspector)inspector));
            }
        }

        private void _handleNewExplorer(object sender, object explorer)
        {
            if (ExplorerAdded != null)
            {
                ExplorerAdded(this, new OutlookExplorerEventArgs((Outlook.Explorer)explorer));
            }
        }

        private void _handleExplorerUpdate(object sender, object explorer)
        {
            if (ExplorerSelectionChanged != null)
            {
                ExplorerSelectionChanged(this, new OutlookExplorerEventArgs((Outlook.Explorer)explorer));
            }
        }

        private void _handleExplorerClose(object sender, object explorer)
        {
            if (ExplorerDisposed != null)
            {
                ExplorerDisposed(this, new OutlookExplorerEventArgs((Outlook.Explorer)explorer));
            }
        }

        public event EventHandler<OutlookExplorerEventArgs> ExplorerAdded;
        public event EventHandler<OutlookExplorerEventArgs> ExplorerDisposed;
        public event EventHandler<OutlookExplorerEventArgs> ExplorerSelectionChanged;
        public event EventHandler<OutlookExplorerEventArgs> ExplorerAddCommandBars;
        public event EventHandler<OutlookInspectorEventArgs> InspectorAdded;
        public event EventHandler<OutlookInspectorEventArgs> InspectorDisposed;
        public event EventHandler<OutlookInspectorEventArgs> InspectorActivated;

        private AddinExpress.MSO.ADXOutlookAppEvents OutlookEvents;

        private void _handleExplorerAddCommandBars(object sender, object explorer)
        {
            if (ExplorerAddCommandBars != null)
            {
                ExplorerAddCommandBars(this, new OutlookExplorerEventArgs((Outlook.Explorer)explorer));
            }
        }

        /// <summary>
        /// Creates the container if it is still null. Adapters call this to build their ADX
        /// controls, so they get a container even when called early.
        /// </summary>
        public override System.ComponentModel.IContainer GetContainer()
        {
            if (components == null)
                components = new System.ComponentModel.Container();
            return components;
        }
        /// <summary>
        /// Called during COM registration and unregistration; both just delegate to the Add-in
        /// Express base.
        /// </summary>
        [ComRegisterFunctionAttribute]
        public static void AddinRegister(Type t)
        {
            ADXRegister(t);
        }
        [ComUnregisterFunctionAttribute]
        public static void AddinUnregister(Type t)
        {
            ADXUnregister(t);
        }

        public override void UninstallControls()
        {
            base.UninstallControls();
        }
        #endregion

        /// <summary>
        /// Null when the host application is not an Outlook application object.
        /// </summary>
        public Outlook._Application OutlookApp
        {
            get
            {
                return HostApplication as Outlook._Application;
            }
        }

        /// <summary>
        /// True for any major version of 11 or lower, which includes the -1 returned when the
        /// version cannot be read.
        /// </summary>
        public bool IsOutlook2003
        {
            get
            {
                return VersionMajor <= 11;
            }
        }

        /// <summary>
        /// Parses the text before the first dot of the Outlook Version string, so "14.5" gives 14.
        /// A null host, a missing version or non-numeric text all make it return -1.
        /// </summary>
        public int VersionMajor
        {
            get
            {
                try
                {
                    return Convert.ToInt32(OutlookApp.Version.Split('.')[0]);
                }
                catch
                {
                    return -1;
                }
            }
        }
    }
}
