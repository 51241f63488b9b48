/*
 * Looks up the constructor that builds the service and facilities for a given service type.
 */
using ZentaTor.BriraTia.Model.Services;
using ZentaTor.BriraTia.Host.Construction;
using System.Windows.Threading;

namespace ZentaTor.BriraTia.Host.HostConfiguration
    {
    public interface IHostConfiguration
        {
        IServiceConstructor GetConstructor ( ServiceType svc_type );
        }
    }
