using System;
using System.Collections.Generic;
using ZentaTor.BriraTia.Model.Services;
using ZentaTor.BriraTia.Model.Contacts;
using ZentaTor.BriraTia.Model.Facilities;

namespace ZentaTor.BriraTia.Host.Construction
{
    /// <summary>
    /// Represents integration of service and facility objects in one entity
    /// </summary>
    public class ServiceAndAssociatedFacilities : IServiceAndAssociatedFacilities
    {
        #region Data Members
        private ServiceType _serviceType;
        private IThirdPartyService _service;
        private List<IFacilityByFacilityType> _facilities;
        private IContactProvider _contactProvider;

        #endregion

        #region IThirdPartyServiceAndAssociatedFacilities realization
        /// <summary>
        /// Service contact provider
        /// </summary>
        public IContactProvider ContactProvider
        {
            get { return _contactProvider; }
        }

        /// <summary>
        /// Type of analyzed service
        /// </summary>
        public ServiceType ServiceType
        {
            get { return _serviceType; }
        }

        /// <summary>
        /// Reference to analyzed service
        /// </summary>
        public IThirdPartyService Service
        {
            get { return _service; }
        }

        /// <summary>
        /// Iterate throuh available facilitez and their types
        /// </summary>
        public IEnumerable<IFacilityByFacilityType> Facilities
        {
            get { return _facilities; }
        }

        /// <summary>
        /// Get facility object by its CLR type
        /// </summary>
        /// <param name="facility_type">Requested facility CLR type</param>
        /// <returns></returns>
        public IFacilityByFacilityType GetFacilityByClrType(Type facility_type)
        {
            // Matches the exact runtime type only, so a derived or wrapping facility class will
            // not be found; null means no match.
            IFacilityByFacilityType result = null;
            foreach (IFacilityByFacilityType obj in _facilities)
            {
                if (obj.Facility.GetType() == facility_type)
                {
                    result = obj;
                    break;
                }
            }

            return result;
        }

        public T GetFacilityByClrType<T>()
            where T : IFacility
        {
            Type t = typeof(T);

            // Returns default(T), null for reference types, when nothing matches or the cast
            // fails, so callers must check for null.
            T ret = default(T);
            IFacilityByFacilityType obj = GetFacilityByClrType(t);
            if (obj != null)
            {
                try
                {
                    ret = (T)obj.Facility;
                }
                catch
                {
                }
            }

            return ret;
        }

        /// <summary>
        /// Get facility/facilities by facility type
        /// </summary>
        /// <param name="facility_type"></param>
        /// <returns></returns>
        public IEnumerable<IFacilityByFacilityType> GetFacilityByFacilityType(FacilityType facility_type)
        {
            // Always returns a new list, possibly empty, never null, so callers can enumerate the
            // result directly.
            List<IFacilityByFacilityType> result = new List<IFacilityByFacilityType>();
            foreach (IFacilityByFacilityType obj in _facilities)
            {
                if (obj.FacilityType == facility_type)
                    result.Add(obj);
            }

            return result;
        }
        #endregion

        #region Construction and Destruction
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="service">Service to be analyzed</param>
        public ServiceAndAssociatedFacilities(ServiceType svc_type, IThirdPartyService service,
            IEnumerable<IFacilityByFacilityType> facilities, 
            IContactProvider contact_provider)
        {
            // The throw happens only when all three checks are true, so a null service alone
            // passes.
            if (service == null && facilities == null && contact_provider == null)
                throw new NullReferenceException();

            _service = service;
            _serviceType = svc_type;
            // The facilities are copied into a private list, so later changes to the caller's
            // collection do not affect lookups.
            _facilities = new List<IFacilityByFacilityType>();
            _facilities.AddRange(facilities);
            _contactProvider = contact_provider;
        }
        #endregion
    }
}
