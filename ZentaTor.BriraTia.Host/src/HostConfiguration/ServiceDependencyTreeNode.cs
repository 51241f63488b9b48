using System;
using ZentaTor.BriraTia.Model.Services;
using ZentaTor.BriraTia.Model.Facilities;
using ZentaTor.BriraTia.Host.Construction;
using System.Collections.Generic;
using ZentaTor.BriraTia.Utils.Timers;
using System.Threading;
using System.Windows.Threading;
using ZentaTor.BriraTia.LogUtils;
using System.Diagnostics;

namespace ZentaTor.BriraTia.Host.HostConfiguration
{
    /// <summary>
    /// Abstract base for all service nodes
    /// </summary>
    public abstract class ServiceDependencyTreeNode : 
        IServiceDependencyTree, ITimeoutable
    {
        #region Private member functions
        /// <summary>
        /// This function notifies state objects, which are responsible for actual processing of events
        /// </summary>
        /// <param name="sender">Analyzed service</param>
        /// <param name="old_status">Previous state of the service</param>
        /// <param name="new_status">New state of the service</param>
        private void _handleServiceStateChange(IThirdPartyService sender, ServiceAvailabilityStatus old_status, ServiceAvailabilityStatus new_status)
        {
			// Availability events are handled by whichever state object is current, so the same
			// event can mean different transitions.
			_currentState.OnServiceStateChanged(old_status, new_status);
        }

        /// <summary>
        /// Make transition between states
        /// </summary>
        /// <param name="new_state">New state tag to transit to</param>
        private void _makeTransitionTo(ServiceInitializationState new_state)
        {
            // Do not do anything, if the transition is to the same state
            if (new_state == _currentState.Tag)
                return;

            // Let the state do its actions before being left
            _currentState.OnStateLeave(new_state);

            // Cache the current state
            ServiceInitializationState prv_state = _currentState.Tag;

            // Replace the state instance
            _currentState = _stateContainer[new_state];

            // Let the new state initialize
            _currentState.OnStateEnter(prv_state);

            // Notify everybody that the state has actually changed
			if( new_state == CurrentState && StateChanged != null )
			{
				// A subscriber's exception is logged rather than rethrown, so a faulty handler
				// cannot break the transition that has already happened.
				try
				{
					StateChanged(this, new ServiceDependencyTreeStateChangedEventArgs(prv_state, new_state));
				}
				catch(Exception e)
				{
					LogInitializationError("Error in StateChange handler: " + e);
				}
			}
        }

		/// <summary>
		/// This function notifies state objects, which are responsible for actual processing of events
		/// </summary>
		/// <param name="sender">Analyzed service</param>
		/// <param name="old_state">Previous state of the service</param>
		/// <param name="new_state">New state of the service</param>
		private void _handleServiceFailures(IThirdPartyService sender, ServiceAPIState old_state, ServiceAPIState new_state)
		{
			// An API failure is treated like going from available to unavailable, reusing the
			// offline and waiting logic; other API states are ignored.
			if(new_state == ServiceAPIState.Faulted)
				_currentState.OnServiceStateChanged(ServiceAvailabilityStatus.Available, ServiceAvailabilityStatus.Unavailable);
		}
		#endregion

		#region Protected member functions
		/// <summary>
		/// Populate collection of child nodes during initialization
		/// </summary>
		/// <param name="children"></param>
		protected virtual void OnPopulateChildren(IList<IServiceDependencyTree> children)
		{
		}

		/// <summary>
		/// Invoke the actual initialization functionality, which is facility-specific
		/// </summary>
		protected virtual void InitializeImplementation()
		{
			// The default only calls Initialize on the service; nodes that override this must call
			// the base method to keep that behaviour.
			Application.Service.Initialize();
		}
        #endregion

        #region Protected types
        /// <summary>
        /// Abstract base for all state implementations
        /// </summary>
        public abstract class State
        {
            #region Data members
            /// <summary>
            /// States hold a back reference and reach the node's private members through it,
            /// because they are nested classes.
            /// </summary>
            private ServiceDependencyTreeNode _context;
            private ServiceInitializationState _tag;
            #endregion

            #region Probes
            /// <summary>
            /// Get context object
            /// </summary>
            public ServiceDependencyTreeNode Context
            {
                get { return _context; }
            }

			/// <summary>
			/// Tick Handler
			/// </summary>
			public virtual void OnTimerTick()
			{}

			/// <summary>
			/// Default state enter handler
			/// </summary>
			/// <param name="old_state"></param>
			public virtual void OnStateEnter(ServiceInitializationState old_state)
			{ }

			/// <summary>
			/// Default state leave handler
			/// </summary>
			/// <param name="new_state"></param>
			public virtual void OnStateLeave(ServiceInitializationState new_state)
			{ }

			/// <summary>
			/// Default initialization handler
			/// </summary>
			public virtual void Initialize()
			{ }

			/// <summary>
			/// Default un-initialization handler
			/// </summary>
			public virtual void Uninitialize()
			{ }

            /// <summary>
            /// Get state identification tag
            /// </summary>
            public ServiceInitializationState Tag
            {
                get { return _tag; }
            }			
			#endregion

			#region Public commands
			/// <summary>
			/// Default state change handler
			/// </summary>
			/// <param name="old_state">Previous service state</param>
			/// <param name="new_state">New service state</param>
			public virtual void OnServiceStateChanged(ServiceAvailabilityStatus old_state, ServiceAvailabilityStatus new_state)
			{ }

            #endregion

            #region Construction and Destruction
            /// <summary>
            /// Construct the state
            /// </summary>
            /// <param name="context">Context object - service dependency tree node instance</param>
            public State(ServiceDependencyTreeNode context, ServiceInitializationState tag)
            {
                if (context == null)
                    throw new NullReferenceException();

                _context = context;
                _tag = tag;
            }
            #endregion
        }

        /// <summary>
        /// Init state object: is responsible for actual functionality supported by descendant nodes
        /// </summary>
        public class WaitingState : State
        {
            #region Data members
            private bool _requiresUninitialization;
            #endregion

            #region Base class override
            /// <summary>
            /// State change handler
            /// </summary>
            /// <param name="old_state">Previous service state</param>
            /// <param name="new_state">New service state</param>
            public override void OnServiceStateChanged(ServiceAvailabilityStatus old_state, ServiceAvailabilityStatus new_state)
            {
                // If the service is unavailable - put the node object to offline state, which will poll
                // the service in short time intervals until it becomes available AND operational (which is required for node to go online)
                if (new_state == ServiceAvailabilityStatus.Unavailable)
                {
                    // A root node, or one whose parent is online, goes offline and retries on a
                    // timer; under a parent that is not online it only waits for the parent.
                    if (Context._parent == null ||
                        (Context._parent != null && Context._parent.CurrentState == ServiceInitializationState.Online))
                    {
                        Context._errorStack.AddError(
                            new DependencyNodeError(ServiceErrorClassification.ServiceOffline, null));
                        Context._makeTransitionTo(ServiceInitializationState.Offline);
                    }
                    else
                    {
                        Context._makeTransitionTo(ServiceInitializationState.Waiting);
                    }
                }
                else if (new_state == ServiceAvailabilityStatus.Available)
                    Context._makeTransitionTo(ServiceInitializationState.Online);
            }

			/// <summary>
			/// Allocate resources
			/// </summary>
			public override void OnStateEnter(ServiceInitializationState old_state)
			{
				// The flag is reset on every entry, so UnInitialize is only called after an
				// Initialize made from this same stay in Waiting.
				_requiresUninitialization = false;
			}

			/// <summary>
			/// Un-initialize the node object
			/// </summary>
			public override void Uninitialize()
			{
				if (_requiresUninitialization)
				{
					Context.Application.Service.UnInitialize();
					_requiresUninitialization = false;
				}
			}

			/// <summary>
			/// Initialize the node object
			/// </summary>
			public override void Initialize()
			{
				// Children may initialize only under an online parent; OnlineState.OnStateEnter is
				// the path that guarantees this.
				if (Context._parent != null && Context._parent.CurrentState != ServiceInitializationState.Online)
				{
					string msg = string.Format("{0}: the state machine is invalid. " +
						"Initialized is dispatched while the parent node is not online! " +
						"Bug - to be fixed momentarily!", Context.GetType().Name);

					throw new HostError(msg);
				}

				try
				{
					// The flag is set before the call, so a service that failed partway through
					// Initialize still gets UnInitialize.
					_requiresUninitialization = true;
						
					Context.InitializeImplementation();
				}
				catch(Exception e)
				{
					// The error is recorded and the node stays in Waiting; no retry timer runs
					// from this state.
					Context._errorStack.AddError(
						new DependencyNodeError(ServiceErrorClassification.UnhandledException, e));

					Context.LogInitializationError(string.Format("Node {0} has encountered unhandled exception when initializing its service: {1}", Context.GetType().Name, e));
				}
			}
            #endregion

			#region Construction and Destruction
			/// <summary>
			/// Construction
			/// </summary>
			/// <param name="context">Context object</param>
			public WaitingState(ServiceDependencyTreeNode context)
                : base(context, ServiceInitializationState.Waiting)
            { }
            #endregion
        }

        /// <summary>
        /// Init state object: is responsible for actual functionality supported by descendant nodes
        /// </summary>
        public class OnlineState : State
        {
            #region Base class overrides
            /// <summary>
            /// State change handler
            /// </summary>
            /// <param name="old_state">Previous service state</param>
            /// <param name="new_state">New service state</param>
            public override void OnServiceStateChanged(ServiceAvailabilityStatus old_state, ServiceAvailabilityStatus new_state)
            {
                if (new_state == ServiceAvailabilityStatus.Unavailable)
                {
                    if (Context._parent == null ||
                        (Context._parent != null && Context._parent.CurrentState == ServiceInitializationState.Online))
                    {
                        Context._errorStack.AddError(
                            new DependencyNodeError(ServiceErrorClassification.ServiceOffline, null));
                        // The transition happens before the children are uninitialized, so they
                        // see this node as no longer online.
                        Context._makeTransitionTo(ServiceInitializationState.Offline);
                    }
                    else
                        Context._makeTransitionTo(ServiceInitializationState.Waiting);

                    // Switch all children to un-initialized state
                    foreach (IServiceDependencyTree child in Context.ChildNodes)
                    {
                        // Children uninitialize every time, whether this node went offline or is
                        // waiting.
                        child.Uninitialize();
                    }
                }
            }

			/// <summary>
			/// Initialize the child nodes - as the node has entered online state
			/// </summary>
			public override void OnStateEnter(ServiceInitializationState old_state)
			{
				// Check the facilities for available license
				IEnumerable<IFacilityByFacilityType> licensings =
					Context.Application.GetFacilityByFacilityType(FacilityType.Licensing);

				// Starts true, so a service with no licensing facility is treated as licensed.
				bool licence_valid = true;
				foreach (IFacilityByFacilityType licensing in licensings)
				{
					// A licensing facility that does not implement ILicensing gives null here and
					// throws a NullReferenceException.
					licence_valid &= (licensing.Facility as Model.Facilities.ILicensing).IsAllowedToRun;
				}

				// Invoke child initializations only if the licence is valid
				if (licence_valid)
				{
					foreach (ServiceDependencyTreeNode child in Context.ChildNodes)
					{
						// Children initialize only after this node is online, which satisfies the
						// parent check in their Initialize.
						child.Initialize();
					}

                    // Handlers are attached only when the licence is valid; OnStateLeave removes
                    // them anyway, and removing a handler that was never added does nothing.
                    foreach (IFacilityByFacilityType licensing in licensings)
					{
						(licensing.Facility as Model.Facilities.ILicensing).LicenceChanged += _handleLicenceChanged;
					}
				}
				else
				{
					Context._errorStack.AddError(
						new DependencyNodeError(ServiceErrorClassification.NoLicence, null));

					Context.LogInitializationError(string.Format("{0}: {1}",
						Context.GetType().Name,
						"No Licence! The service will go offline!"));

					// Moving to Offline starts the retry timer, so the licence is checked again on
					// every later transition to Online.
					Context._makeTransitionTo(ServiceInitializationState.Offline);
					Context.Application.Service.UnInitialize();
				}
			}

			/// <summary>
			/// Stop listening to licence changes
			/// </summary>
			public override void OnStateLeave(ServiceInitializationState new_state)
			{
				IEnumerable<IFacilityByFacilityType> licensings =
					Context.Application.GetFacilityByFacilityType(FacilityType.Licensing);

				foreach (IFacilityByFacilityType licensing in licensings)
				{
					(licensing.Facility as Model.Facilities.ILicensing).LicenceChanged -= _handleLicenceChanged;
				}
			}

			/// <summary>
			/// Un-initialize the service and the child nodes
			/// </summary>
			public override void Uninitialize()
			{
				// Switching to Waiting first runs OnStateLeave, which unsubscribes the licence
				// handlers before the service shuts down.
				Context._makeTransitionTo(ServiceInitializationState.Waiting);

				try
				{
					Context.Application.Service.UnInitialize();

					// Send uninitialize request to child nodes
					foreach (IServiceDependencyTree child in Context.ChildNodes)
					{
						child.Uninitialize();
					}
				}
				catch (Exception e)
				{
					Context._errorStack.AddError(
						new DependencyNodeError(ServiceErrorClassification.UnhandledException, e));

					Context.LogInitializationError(string.Format("Node {0} has encountered unhandled exception when un-initializing its service: {1}",
						Context.GetType().Name, e));
				}
			}
			#endregion
			
			#region Construction and Destruction
			/// <summary>
            /// Construction
            /// </summary>
            /// <param name="context">Context object</param>
            public OnlineState(ServiceDependencyTreeNode context)
                : base(context, ServiceInitializationState.Online)
            { }
            #endregion

			#region Private implementation
			/// <summary>
			/// Handler for changes in the licensing object
			/// </summary>
			private void _handleLicenceChanged(object sender, EventArgs e)
			{
				// Any LicenceChanged event is treated as losing the licence; its arguments are not
				// inspected.
				Context._errorStack.AddError(
					new DependencyNodeError(ServiceErrorClassification.NoLicence, null));

				Context.LogInitializationError(string.Format("{0}: facility {1} has reported that the licence has become unavailable. The corresponding service will go offline!",
				sender.GetType().Name, 
						Context.GetType().Name
					));

				// Offline, then service UnInitialize, then children: the children see a parent
				// that is not online and go to Waiting.
				Context._makeTransitionTo(ServiceInitializationState.Offline);
				Context.Application.Service.UnInitialize();

                // Notify children that they should un-initialize their services
                foreach (IServiceDependencyTree node in Context.ChildNodes)
                {
                    node.Uninitialize();
                }
			}
			#endregion
		}

        /// <summary>
        /// Init state object: is responsible for actual functionality supported by descendant nodes
        /// </summary>
        public class OfflineState : State
        {
            #region Base class overrides
            /// <summary>
            /// State change handler
            /// </summary>
            /// <param name="old_state">Previous service state</param>
            /// <param name="new_state">New service state</param>
            public override void OnServiceStateChanged(ServiceAvailabilityStatus old_state, ServiceAvailabilityStatus new_state)
            {
                if (new_state == ServiceAvailabilityStatus.Available)
                    Context._makeTransitionTo(ServiceInitializationState.Online);
            }

            /// <summary>
            /// Start timer to schedule initialization requests
            /// </summary>
            public override void OnStateEnter(ServiceInitializationState old_state)
            {
                // The node is scheduled as a repeating timer (IsOneShot is false) and retries
                // Initialize every interval, 20 seconds by default, until it leaves Offline.
                MultiTimer.Instance.ScheduleObject(
                    Context, 
                    new TimerCounter(Context._periodicInitializationInverval));
            }

            /// <summary>
            /// Stop the timer
            /// </summary>
            public override void OnStateLeave(ServiceInitializationState new_state)
            {
                // Unscheduling on leave ensures a node never holds more than one timer entry.
                MultiTimer.Instance.UnScheduleObject(Context);
            }

            /// <summary>
            /// Handle timeout event
            /// </summary>
            public override void OnTimerTick()
            {
                Initialize();
            }

			/// <summary>
			/// Go back to waiting state
			/// </summary>
			public override void Uninitialize()
			{
				// Moving to Waiting also stops the retry timer through OnStateLeave.
				Context._makeTransitionTo(ServiceInitializationState.Waiting);
			}

			/// <summary>
			/// Initialize the node - as it has entered offline state
			/// </summary>
			public override void Initialize()
			{
				if (Context._parent != null && Context._parent.CurrentState != ServiceInitializationState.Online)
				{
					string msg = string.Format("{0}: the state machine is invalid. " +
						"Initialized is dispatched while the parent node is not online! " +
						"Bug - to be fixed momentarily!", Context.GetType().Name);

					throw new HostError(msg);
				}

				try
				{
					// Unlike Waiting, nothing tracks whether the service needs uninitializing
					// here; a failed attempt is simply retried on the next tick.
					Context.InitializeImplementation();
				}
				catch(Exception e)
				{
					Context._errorStack.AddError(
						new DependencyNodeError(ServiceErrorClassification.UnhandledException, e));

					Context.LogInitializationError(string.Format("Node {0} has encountered unhandled exception when initializing its service: {1}", Context.GetType().Name, e));
				}
			}
            #endregion

            #region Construction and Destruction
            /// <summary>
            /// Construction
            /// </summary>
            /// <param name="context">Context object</param>
            public OfflineState(ServiceDependencyTreeNode context)
                : base(context, ServiceInitializationState.Offline)
            { }
			#endregion
        }
        #endregion

        #region Data members
        private Dictionary<ServiceInitializationState, State> _stateContainer;
        private ServiceDependencyTreeNode _parent;
		private DependencyNodeErrorStack _errorStack;
        /// <summary>
        /// This is the Offline retry period; the setter ignores zero and negative values.
        /// </summary>
        private TimeSpan _periodicInitializationInverval = TimeSpan.FromSeconds(20);

        /// <summary>
        /// Current state instance reference
        /// </summary>
        private State _currentState;
        IServiceAndAssociatedFacilities _application;
        Dispatcher _mainThreadDispatcher;
        List<IServiceDependencyTree> _children;
        #endregion

        #region IServiceDependencyTree realization
        /// <summary>
        /// Object representation of the service
        /// </summary>
        public IServiceAndAssociatedFacilities Application
        {
            get { return _application; }
        }

        /// <summary>
        /// Enumerate descendant service nodes
        /// </summary>
        public IEnumerable<IServiceDependencyTree> ChildNodes
        {
            get { return _children; }
        }

        /// <summary>
        /// Un-initialize the service
        /// </summary>
        public void Uninitialize()
        {
            _currentState.Uninitialize();
        }

        /// <summary>
        /// Initialize service and all descendant nodes
        /// </summary>
        public void Initialize()
        {
            _currentState.Initialize();
        }

		/// <summary>
		/// Check error stack
		/// </summary>
		public DependencyNodeErrorStack ErrorStack
		{
			get { return _errorStack; }
		}

        /// <summary>
        /// Current service node state
        /// </summary>
        public ServiceInitializationState CurrentState
        {
            get { return _currentState.Tag; }
        }

        /// <summary>
        /// Subscribe for state change notification
        /// </summary>
        public event EventHandler<ServiceDependencyTreeStateChangedEventArgs> StateChanged;
        #endregion      

        #region ITimeoutable implementation
        bool ITimeoutable.IsOneShot
        {
            get { return false; }
        }

        void ITimeoutable.Timeout(object state)
        {
            // Timer callbacks come in on a timer thread, so the tick is marshalled to the main
            // dispatcher before it touches the state machine.
            _mainThreadDispatcher.BeginInvoke(new ThreadStart(() => { _currentState.OnTimerTick(); }));
        }

        object ITimeoutable.State
        {
            get { return null; }
        }
        #endregion

        #region Construction and Destruction
        /// <summary>
        /// Construct the object given its parent
        /// </summary>
        /// <param name="parent">Parent node object</param>
        protected ServiceDependencyTreeNode(Dispatcher main_thread_dispatcher, ServiceDependencyTreeNode parent)
        {
			// The last 10 errors per node are kept.
			_errorStack = new DependencyNodeErrorStack(10);

            if (main_thread_dispatcher == null)
                throw new NullReferenceException();

            _mainThreadDispatcher = main_thread_dispatcher;
            _parent = parent;
            _children = new List<IServiceDependencyTree>();

            // This runs before the states and the application exist, so child construction must
            // not use Application or CurrentState on this parent.
            OnPopulateChildren(_children);

            _stateContainer = new Dictionary<ServiceInitializationState, State>();
            _stateContainer.Add(ServiceInitializationState.Waiting, new WaitingState(this));
            _stateContainer.Add(ServiceInitializationState.Offline, new OfflineState(this));
            _stateContainer.Add(ServiceInitializationState.Online, new OnlineState(this));

            // Every node starts in Waiting; nothing connects until Initialize is called on the
            // root.
            _currentState = _stateContainer[ServiceInitializationState.Waiting];
            // A virtual call from the base constructor, so a derived class's GetServiceConstructor
            // runs before that class's constructor body.
            _application = GetServiceConstructor().Construct();
            // Subscribed after the current state is set, because the handlers forward to
            // _currentState.
            _application.Service.ServiceAvailabilityChanged += new ServiceAvailabilityStatusChanged(_handleServiceStateChange);
			_application.Service.ServiceAPIStateChanged += new ServiceAPIStateChanged(_handleServiceFailures);
        }
        #endregion

		#region Abstract member functions
		/// <summary>
		/// Get concrete service constructor
		/// </summary>
		/// <returns></returns>
		protected abstract IServiceConstructor GetServiceConstructor();
		#endregion

        #region Properties
        public TimeSpan PeriodicInitializationInverval
        {
            get { return _periodicInitializationInverval; }
            set { if (value.TotalMilliseconds > 0) _periodicInitializationInverval = value; }
        }
        #endregion

		/// <summary>
		/// Transponse sub-tree into array
		/// </summary>
		/// <returns></returns>
		public IServiceDependencyTree[] ToArray()
		{
			// Pre-order walk: this node first, then each child's subtree in the order the children
			// were added.
			List<IServiceDependencyTree> list = new List<IServiceDependencyTree>();
			list.Add(this);
			foreach (IServiceDependencyTree child in _children)
			{
				list.AddRange(child.ToArray());
			}

			return list.ToArray();
		}

		/// <summary>
		/// Put message to log
		/// </summary>
		/// <param name="error_text"></param>
		public void LogInitializationError(string error_text)
		{
			ApplicationLog<HostLogCategories>.WriteEntry(error_text,
				LogDetailLevel.Medium,
				HostLogCategories.Startup, 0,
				EventLogEntryType.Error);


		}

		/// <summary>
		/// Return child nodes of specified type
		/// </summary>
		/// <typeparam name="NodeType"></typeparam>
		/// <returns></returns>
		public NodeType[] GetChildNodesByType<NodeType>()
			where NodeType : ServiceDependencyTreeNode
		{ 
			List<NodeType> nodes = new List<NodeType>();
			foreach(ServiceDependencyTreeNode node in _children)
			{
				try
				{
					// The cast exception filters out children of other types; only matching nodes
					// are returned, in child order.
					NodeType n = (NodeType)node;
					nodes.Add(n);
				}
				catch
				{ }
			}

			return nodes.ToArray();
		}

		/// <summary>
		/// Get main thread dispatcher
		/// </summary>
		public Dispatcher MainThreadDispatcher
		{
			get { return _mainThreadDispatcher; }
		}
    }
}
