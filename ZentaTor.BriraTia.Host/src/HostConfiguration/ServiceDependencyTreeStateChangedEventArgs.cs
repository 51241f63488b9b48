/*
 * Carries the earlier and the current ServiceInitializationState of a service dependency tree when
 * its state changes, so handlers can compare the two. Both values are fixed by the constructor and
 * exposed only through read-only properties.
 */
namespace ZentaTor.BriraTia.Host.HostConfiguration
{
    public class ServiceDependencyTreeStateChangedEventArgs : System.EventArgs
    {
        public ServiceDependencyTreeStateChangedEventArgs(ServiceInitializationState old_state, 
                                                          ServiceInitializationState new_state)
        {
            _oldState = old_state;
            _newState = new_state;
        }
        public ServiceInitializationState OldState
        {
            get
            {
                return _oldState;
            }
        }
        public ServiceInitializationState NewState
        {
            get
            {
                return _newState;
            }
        }
        private ServiceInitializationState _oldState;
        private ServiceInitializationState _newState;
    }
}
