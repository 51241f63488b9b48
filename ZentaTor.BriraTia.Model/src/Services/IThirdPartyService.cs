using System.Windows.Threading;

namespace ZentaTor.BriraTia.Model.Services
{
    /// <summary>
    /// A service the host starts and stops (phone system, Outlook, messenger), with its availability
    /// and API state.
    /// </summary>
    public interface IThirdPartyService
    {
        ServiceAvailabilityStatus Status { get; }
        ServiceAPIState APIState { get; }
        Dispatcher MainThreadDispatcher { get; }
        string InternalServiceName { get; }

        void Initialize();
        void UnInitialize();

        event ServiceAvailabilityStatusChanged ServiceAvailabilityChanged;
        event ServiceAPIStateChanged ServiceAPIStateChanged;
    }
}
