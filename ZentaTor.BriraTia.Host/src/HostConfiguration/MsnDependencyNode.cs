using System;
using ZentaTor.BriraTia.Host.Construction;
using ZentaTor.BriraTia.Model.Services;

namespace ZentaTor.BriraTia.Host.HostConfiguration
{
	/// <summary>
	/// Dependency node containing implementation of MSN service
	/// </summary>
	public class MsnDependencyNode : ServiceDependencyTreeNode
	{
		#region Base class overrides
		protected override IServiceConstructor GetServiceConstructor()
		{
			return new MsnServiceConstructor();
		}
		#endregion

		#region Construction and Destruction
		/// <summary>
		/// Only the tree can create initial node objects (construction of node with non-null parent)
		/// </summary>
		public MsnDependencyNode(System.Windows.Threading.Dispatcher main_thread_dispatcher, LancteDependencyNode parent)
			: base(main_thread_dispatcher, parent)
		{
			// This check runs after the base constructor has already built and subscribed the
			// service.
			if (parent == null)
				throw new NullReferenceException();
		}
		#endregion
	}
}
