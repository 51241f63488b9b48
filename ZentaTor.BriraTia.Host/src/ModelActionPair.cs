/*
 * Pairs a facility with a contact entry, and supplies a comparison that orders pairs by the name
 * of the facility's service.
 */
using ZentaTor.BriraTia.Model;
using ZentaTor.BriraTia.Model.Contacts;
using ZentaTor.BriraTia.Model.Facilities;

namespace ZentaTor.BriraTia.Host
{
    public struct ModelActionPair
    {
        public IFacility Facility;
        public IContactEntry ContactEntry;

        /// <summary>
        /// Pairs whose facility has no service sort first, and two such pairs are equal. Other
        /// pairs compare InternalServiceName as a culture-sensitive string comparison.
        /// </summary>
        public static int CompareByService(ModelActionPair x, ModelActionPair y)
        {
            if ((x.Facility.Service == null) && (y.Facility.Service == null))
            {
                return 0;
            }
            if (x.Facility.Service == null)
            {
                return -1;
            }
            if (y.Facility.Service == null)
            {
                return 1;
            }

            return x.Facility.Service.InternalServiceName.CompareTo(y.Facility.Service.InternalServiceName);
        }

        public ModelActionPair(IFacility AFacility, IContactEntry AContactEntry)
        {
            Facility = AFacility;
            ContactEntry = AContactEntry;
        }
    }
}
