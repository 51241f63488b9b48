using ZentaTor.BriraTia.Model.Facilities;

namespace ZentaTor.BriraTia.Host.Construction
    {
    /// <summary>
    /// Created by the host.
    /// </summary>
    public interface IFacilityByFacilityType
        {
        /// <summary>
        /// One facility together with the type used to find it.
        /// </summary>
        FacilityType FacilityType { get; }
        IFacility Facility { get; }
        }
    }
