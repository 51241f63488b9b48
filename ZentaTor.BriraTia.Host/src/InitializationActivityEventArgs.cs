/*
 * Event data that names the service dependency tree node an initialization activity concerns. The
 * constructor rejects a null node, so AffectedNode of any built instance is never null.
 */
namespace ZentaTor.BriraTia.Host
{
    using ZentaTor.BriraTia.Host.HostConfiguration;
    using System;

    public class InitializationActivityEventArgs : EventArgs
    {
        public InitializationActivityEventArgs(IServiceDependencyTree affected_node)
        {
            if(affected_node == null)
            {
                throw new System.NullReferenceException();
            }
            _affectedNode = affected_node;
        }

        public IServiceDependencyTree AffectedNode
        {
            get
            {
                return _affectedNode;
            }
        }
        private IServiceDependencyTree _affectedNode;
    }
}
