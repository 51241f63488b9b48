using System;

using ZentaTor.BriraTia.Model.Facilities;

namespace ZentaTor.BriraTia.Host.Construction
{
    /// <summary>
    /// Implementation of facility type annotation
    /// </summary>
    public class FacilityByFacilityType : IFacilityByFacilityType
    {
        #region Data members
        private IFacility _facility;
        private FacilityType _facilityType;
        #endregion

        #region Interface IFacilityByFacilityType
        /// <summary>
        /// Logical type of the facility
        /// </summary>
        public FacilityType FacilityType
        {
            get 
            {
                return _facilityType;
            }
        }

        /// <summary>
        /// Facility itself
        /// </summary>
        public IFacility Facility
        {
            get 
            {
                return _facility;
            }
        }
        #endregion

        #region Construction and Destruction
        /// <summary>
        /// Constructor to be called by service constructors only
        /// </summary>
        /// <param name="facility">Facility to be annotated</param>
        /// <param name="facility_type">Logical type of the facility</param>
        public FacilityByFacilityType(IFacility facility, FacilityType facility_type)
        {
            // A null facility is rejected here, so the Facility property never returns null and
            // lookups can call Facility.GetType() without checking.
            if (facility == null)
                throw new NullReferenceException();

            // Both values are fixed at construction; the annotation cannot be re-tagged later.
            _facility = facility;
            _facilityType = facility_type;
        }
        #endregion
    }
}
