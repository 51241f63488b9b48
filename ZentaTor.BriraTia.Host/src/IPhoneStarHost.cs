using System;
using ZentaTor.BriraTia.Host.Construction;
using ZentaTor.BriraTia.Host.HostConfiguration;
using ZentaTor.BriraTia.Model.Contacts;
using ZentaTor.BriraTia.Model.Facilities;
using ZentaTor.BriraTia.Model.MissedCalls;
using ZentaTor.BriraTia.Model.Services;
using Microsoft.Office.Interop.Outlook;
using System.Collections.Generic;
using System.Windows.Threading;

namespace ZentaTor.BriraTia.Host
    {
    /// <summary>
    /// Central host the add-in uses to reach contact providers, services, facilities and their
    /// health tree.
    /// </summary>
    public interface IPhoneStarHost
        {
        // The properties exported from the contact provider svc
        IRootContactProvider RootContactProvider { get; }
        IMissedCallsProvider MissedCallsProvider { get; }

        // The properties exported from Model Facility Registry...
        IEnumerable<IFacility> Facilities ( FacilityType AFacilityType );


        // Exposing the services...
        IEnumerable<IThirdPartyService> Services { get; }
        /// <summary>
        /// Looks up a running service by its CLR class or interface type.
        /// </summary>
        IThirdPartyService GetServiceByType ( Type AServiceClassOrInterface );
        IFacility GetFacilityByClrType ( Type facility_type );

        // Some helper functions...
        IModelHelpers HelperFunctions { get; }

        // Queries...
        IEnumerable<IFacility> GetFacilitiesByServiceType ( ServiceType type );
        
        // Lifetime management

        void Initialize();
        /// <summary>
        /// Counterpart of Initialize; shuts the services down.
        /// </summary>
        void Uninitialize();

        // A probe into the app's diagnostic data...
        IServiceDependencyTree RootNode { get; }


        /// <summary>
        /// Hands the host the running client application object.
        /// </summary>
        void SetOutlookApp(_Application outlook_app);

        event ServiceAPIStateChanged ServiceFaulting;
        event EventHandler<InitializationActivityEventArgs> InitializationActivity;
        }
    }
