/*
 * A service dependency tree node whose service is built by OutlookServiceConstructor. During
 * initialization it passes the stored Outlook application object to that service and then runs the
 * base initialization. If SetOutlookApp was never called, the service receives null.
 */
namespace ZentaTor.BriraTia.Host.HostConfiguration
{
    using ZentaTor.BriraTia.Host.Construction;
    using ZentaTor.BriraTia.Outlook.Service;
    using Dispatcher = System.Windows.Threading.Dispatcher;
    using OL = Microsoft.Office.Interop.Outlook;
    public class OutlookDependencyNode : ServiceDependencyTreeNode
    {
        protected override void InitializeImplementation()
        {
            (Application.Service as IOutlookService).SetOutlookApp(_outlookApp);
            base.InitializeImplementation();
        }

        protected override IServiceConstructor GetServiceConstructor()
        {
            return new OutlookServiceConstructor();
        }
        public void SetOutlookApp(OL._Application outlook_app)
        {
            if(outlook_app == null)
            {
                throw new System.ArgumentNullException();
            }
            _outlookApp = outlook_app;
        }
        private OL._Application _outlookApp;
        /// <summary>
        /// A null parent is rejected, but only after the base constructor has already been called
        /// with it.
        /// </summary>
        public OutlookDependencyNode(Dispatcher main_thread_dispatcher, LancteDependencyNode parent)
            : base(main_thread_dispatcher, parent)
        {
            if(parent == null)
            {
                throw new System.NullReferenceException();
            }
        }
    }
}
