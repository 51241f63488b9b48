/*
 * Declares helpers that collect every entry reachable from a contact and list the
 * facility-and-entry pairs available for contacts or entries, filtered either by service type or
 * by facility type.
 */
using System.Collections.Generic;
using ZentaTor.BriraTia.Model.Contacts;
using ZentaTor.BriraTia.Model.Facilities;
using ZentaTor.BriraTia.Model.Services;
using Microsoft.Win32;

namespace ZentaTor.BriraTia.Host
    {
    public interface IModelHelpers
        {
        #region GetAllContactEntries

        List<IContactEntry> GetAllContactEntries ( IContact AContact );

        #endregion

        #region GetAvailableActions

        /// <summary>
        /// The overloads cover one contact, one entry or a list of entries, each paired with either
        /// a service type or a facility type.
        /// </summary>
        List<ModelActionPair> GetAvailableActions ( IContact AContact,
                                                    ServiceType AActionType );

        List<ModelActionPair> GetAvailableActions ( IContactEntry AContactEntry,
                                                    ServiceType AActionType );

        List<ModelActionPair> GetAvailableActions ( IContact AContact,
                                                    FacilityType AActionType );

        List<ModelActionPair> GetAvailableActions ( IContactEntry AContactEntry,
                                                    FacilityType AActionType );

        List<ModelActionPair> GetAvailableActions ( IEnumerable<IContactEntry> AContactEntryList,
                                                    FacilityType AActionType );

        List<ModelActionPair> GetAvailableActions ( IEnumerable<IContactEntry> AContactEntryList,
                                                    ServiceType AActionType );


        #endregion
        }
    }
