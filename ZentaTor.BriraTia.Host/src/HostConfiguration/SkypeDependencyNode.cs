/*
 * A service dependency tree node whose service is built by SkypeServiceConstructor. Its
 * initialization only calls Initialize on that service and, unlike the Outlook node, does not call
 * the base InitializeImplementation.
 */
namespace ZentaTor.BriraTia.Host.HostConfiguration
{
    using ZentaTor.BriraTia.Host.Construction;
    using Dispatcher = System.Windows.Threading.Dispatcher;
    public class SkypeDependencyNode : ServiceDependencyTreeNode
    {
        protected override void InitializeImplementation()
        {
             Application.Service.Initialize();
        }
        protected override IServiceConstructor GetServiceConstructor()
        {
            return new SkypeServiceConstructor();
        }
        public SkypeDependencyNode(Dispatcher main_thread_dispatcher, LancteDependencyNode parent)
            : base(main_thread_dispatcher, parent)
        {
            // A null parent is rejected, but only after the base constructor has run with it.
            if(parent == null)
            {
                throw new System.NullReferenceException();
            }
        }
    }
}
