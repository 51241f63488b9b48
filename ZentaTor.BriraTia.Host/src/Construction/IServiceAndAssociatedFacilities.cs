using System;
using System.Collections.Generic;
using ZentaTor.BriraTia.Model.Contacts;
using ZentaTor.BriraTia.Model.Services;
using ZentaTor.BriraTia.Model.Facilities;

namespace ZentaTor.BriraTia.Host.Construction
    {
    /// <summary>
    /// For some reason we like to distinguish between the 
    /// contact connectors amongst themselves, and the contact
    /// connectors as "one" group. We don't like to randomly hand out
    /// properties to the *metamodel*, but on the other hand, we like to have a loose
    /// coupling between the properties exported by the service object, and the
    /// metamodel.
    /// </summary>
    public interface IServiceAndAssociatedFacilities
        {
        /// <summary>
        /// Contact source exported by this service, kept behind this interface so the metamodel
        /// stays loosely coupled to the service object.
        /// </summary>
        IContactProvider ContactProvider { get; }

        ServiceType ServiceType { get; }
        

        IThirdPartyService Service { get; }
        /// <summary>
        /// Each facility is paired with the facility type it was registered under.
        /// </summary>
        IEnumerable<IFacilityByFacilityType> Facilities { get; }

        IFacilityByFacilityType GetFacilityByClrType ( Type facility_type );
        /// <summary>
        /// Typed form of the CLR-type lookup.
        /// </summary>
        T GetFacilityByClrType<T> () where T : IFacility;
        IEnumerable<IFacilityByFacilityType> GetFacilityByFacilityType ( FacilityType facility_type );
        }
    }
