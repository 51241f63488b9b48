using System.Threading;
using System.Windows.Threading;

namespace ZentaTor.BriraTia.Model.Services
{
    /// <summary>
    /// Base of the services: keeps Status and APIState and raises their change events on the main
    /// thread (directly when already on it). Initialize and UnInitialize do nothing unless overridden.
    /// </summary>
    public abstract class ThirdPartyServiceBase : IThirdPartyService
    {
        private readonly Dispatcher _mainThreadDispatcher;
        private ServiceAvailabilityStatus _status;
        private ServiceAPIState _apiState;

        public abstract string FriendlyNameID { get; }

        public abstract string InternalServiceName { get; }

        /// <summary>
        /// Version of the application behind the service; empty while it is not known.
        /// </summary>
        public virtual string ApplicationVersion
        {
            get { return string.Empty; }
        }

        public Dispatcher MainThreadDispatcher
        {
            get { return _mainThreadDispatcher; }
        }

        public ServiceAvailabilityStatus Status
        {
            get { return _status; }
            protected set
            {
                ServiceAvailabilityStatus old_status = _status;
                if (old_status != value)
                {
                    _status = value;
                    _raiseOnMainThread(() =>
                    {
                        if (ServiceAvailabilityChanged != null)
                            ServiceAvailabilityChanged(this, old_status, value);
                    });
                }
            }
        }

        public ServiceAPIState APIState
        {
            get { return _apiState; }
            protected set
            {
                ServiceAPIState old_state = _apiState;
                if (old_state != value)
                {
                    _apiState = value;
                    // The subclass hook runs at once, on the thread that changed the state.
                    OnAPIStateChanged(old_state, value);
                    _raiseOnMainThread(() =>
                    {
                        if (ServiceAPIStateChanged != null)
                            ServiceAPIStateChanged(this, old_state, value);
                    });
                }
            }
        }

        protected virtual void OnAPIStateChanged(ServiceAPIState old_state, ServiceAPIState new_state)
        {
        }

        public virtual void Initialize()
        {
        }

        public virtual void UnInitialize()
        {
        }

        public event ServiceAvailabilityStatusChanged ServiceAvailabilityChanged;

        public event ServiceAPIStateChanged ServiceAPIStateChanged;

        private void _raiseOnMainThread(ThreadStart raise)
        {
            if (_mainThreadDispatcher == null || _mainThreadDispatcher.Thread == Thread.CurrentThread)
                raise();
            else
                _mainThreadDispatcher.BeginInvoke(raise);
        }

        protected ThirdPartyServiceBase(Dispatcher mainThreadDispatcher)
        {
            _mainThreadDispatcher = mainThreadDispatcher;
        }
    }
}
