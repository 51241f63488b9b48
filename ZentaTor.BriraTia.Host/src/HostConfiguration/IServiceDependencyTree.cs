/*
 * Declares a tree of service nodes, each with its constructed service, child nodes, an initialize
 * and uninitialize lifecycle, an error stack, a current state and a state-change event, plus enums
 * for the states and error kinds.
 */
using System;
using System.Collections.Generic;
using ZentaTor.BriraTia.Host.Construction;
using System.Windows.Threading;

namespace ZentaTor.BriraTia.Host.HostConfiguration
    {
    public enum ServiceInitializationState
        {
        Waiting,
        Online,
        Offline
        }

	public enum ServiceErrorClassification
	{
		ServiceOffline,
		NoLicence,
		UnhandledException
	}

    public interface IServiceDependencyTree
        {
        IServiceAndAssociatedFacilities Application { get; }
        IServiceDependencyTree[] ToArray ( );


        IEnumerable<IServiceDependencyTree> ChildNodes { get; }

        void Uninitialize ( );
        void Initialize ( );
        DependencyNodeErrorStack ErrorStack { get; }
        ServiceInitializationState CurrentState { get; }

        TimeSpan PeriodicInitializationInverval { get; set; }

        event EventHandler<ServiceDependencyTreeStateChangedEventArgs> StateChanged;

        /// <summary>
        /// A WPF Dispatcher, through which callers can marshal work onto its thread.
        /// </summary>
        Dispatcher MainThreadDispatcher { get; }
        }
    }
