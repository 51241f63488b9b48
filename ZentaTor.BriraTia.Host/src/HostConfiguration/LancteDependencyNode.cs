/*
 * Root of the service dependency tree: it builds the LANCTE service, adds MSN, Outlook and Skype
 * nodes as children, and loads configured local extensions into the LANCTE telephony facility
 * before starting its service.
 */
using ZentaTor.BriraTia.Host.Construction;
using ZentaTor.BriraTia.LANCTE.Telephony;
using ZentaTor.BriraTia.Model.Contacts;
using ZentaTor.BriraTia.Conf;
using System.Collections.Generic;

namespace ZentaTor.BriraTia.Host.HostConfiguration
{
    /// <summary>
    /// Dependency node containing implementation of LANCTE service
    /// </summary>
    public class LancteDependencyNode : ServiceDependencyTreeNode
    {
        #region Base class overrides
        /// <summary>
        /// Called inside the try/catch of WaitingState or OfflineState Initialize, so exceptions
        /// here are stored on the error stack and logged. OfflineState repeats this call on each
        /// timer tick.
        /// </summary>
        protected override void InitializeImplementation()
        {
            // Load local extensions
            LANCTETelephonyFacility telephony = Application.GetFacilityByClrType<LANCTETelephonyFacility>();
			if (telephony != null)
			{
				// Extensions load only while the facility holds none, so repeated runs do not add
				// them a second time.
				if (telephony.Extensions.Length == 0)
				{
					LANCTESection lcfg = (LANCTESection)PhoneStarConfiguration.Instance;
					foreach (string extension in lcfg.Extensions)
					{
						if (extension != string.Empty)
							telephony.AddLocalExtension(new PhoneNumberContactEntry(null, extension));
					}
				}
			}
			else
			{
				LogInitializationError("LANCTETelephonyFacility could not be found! Telephony is not available!");
			}

			base.InitializeImplementation();
        }

        /// <summary>
        /// We want to return LANCTE
        /// </summary>
        /// <returns></returns>
        protected override IServiceConstructor GetServiceConstructor()
        {
            return new LancteServiceConstructor();
        }

        /// <summary>
        /// Populate child nodes
        /// </summary>
        /// <param name="children"></param>
        protected override void OnPopulateChildren(IList<IServiceDependencyTree> children)
        {
            // Runs inside the base constructor before this node's service is built, so these
            // children and their services exist first. OnlineState initializes them in this order
            // when this node goes online.
            children.Add(new MsnDependencyNode(MainThreadDispatcher, this));
            children.Add(new OutlookDependencyNode(MainThreadDispatcher, this));
            children.Add(new SkypeDependencyNode(MainThreadDispatcher, this));
        }
        #endregion

        #region Construction and Destruction
        /// <summary>
        /// Only the tree can create the root object
        /// </summary>
        public LancteDependencyNode(System.Windows.Threading.Dispatcher main_thread_dispatcher)
            : base(main_thread_dispatcher, null)
        { }
        #endregion
    }
}
