/*
 * Implements the model helpers against a host. A bounded recursive walk of the contact tree
 * gathers contact entries and removes duplicates. Action lists come from asking each facility
 * supplied by the host, chosen by service type or by facility type, whether it consumes an entry.
 * The contact overloads first flatten the contact into entries, and the list overloads concatenate
 * the results for each entry. Every member is implemented explicitly, so calls between members go
 * through a cast to IModelHelpers.
 */
using System;
using System.Collections.Generic;
using ZentaTor.BriraTia.Model.Contacts;
using ZentaTor.BriraTia.Model.Services;
using ZentaTor.BriraTia.Model.Facilities;

namespace ZentaTor.BriraTia.Host
    {
    public class ModelHelpers : IModelHelpers
        {
        /// <summary>
        /// The host queried for facilities; only the constructor sets it, and the constructor
        /// rejects null.
        /// </summary>
        private IPhoneStarHost _model;

        /// <summary>
        /// Depth-first walk that adds the entries of every IUnassociatedContact it reaches.
        /// ARecusionLimit counts the levels still allowed, so a limit of 10 covers the start
        /// contact plus ten nested levels, and deeper contacts are ignored without error.
        /// </summary>
        private void _recurse_GetAllContactEntries ( List<IContactEntry> AAccumulator,
                                                     IContact AContactToSearch,
                                                     int ARecusionLimit )
            {
            // A null accumulator or contact ends only this branch, silently, so null nested
            // contacts are skipped.
            if ( AAccumulator == null || AContactToSearch == null )
                {
                return;
                }

            // Only an IUnassociatedContact contributes entries; other contacts are searched only
            // for their children.
            if ( AContactToSearch is IUnassociatedContact )
                {
                AAccumulator.AddRange ( ( AContactToSearch as IUnassociatedContact ).Entries );
                }

            if ( ARecusionLimit > 0 )
                {
                foreach ( IContact inner_contact in AContactToSearch.Contacts )
                    {
                    _recurse_GetAllContactEntries ( AAccumulator, inner_contact, ARecusionLimit - 1 );
                    }
                }
            }

        #region IModelHelpers Members

        List<IContactEntry> IModelHelpers.GetAllContactEntries ( IContact AContact )
            {
            int RECURSION_LIMIT = 10;

            List<IContactEntry> tmp = new List<IContactEntry> ( );
            _recurse_GetAllContactEntries ( tmp, AContact, RECURSION_LIMIT );

            // remove any duplicates...
            for ( int i = 0; i < tmp.Count - 1; i++ )
                {
                // For each kept entry i, the loop scans backward from the end and removes later
                // equal entries. Going backward keeps the unvisited indexes valid after RemoveAt,
                // and the first occurrence wins. Example: [a, b, a, a] becomes [a, b].
                for ( int j = tmp.Count - 1; j > i; j-- )
                    {
                    // Equality depends on each entry implementing
                    // System.Collections.IEqualityComparer; the cast throws InvalidCastException
                    // for an entry that does not.
                    if ( ( ( System.Collections.IEqualityComparer ) tmp [ i ] ).Equals ( tmp [ i ], tmp [ j ] ) )
                        {
                        tmp.RemoveAt ( j );
                        }
                    }
                }

            return tmp;
            }

        List<ModelActionPair> IModelHelpers.GetAvailableActions ( IContact AContact,
                                                                  ServiceType AActionType )
            {
            // Flattens the contact into its de-duplicated entries, then delegates to the list
            // overload.
            return ( this as IModelHelpers ).GetAvailableActions ( ( this as IModelHelpers ).GetAllContactEntries ( AContact ),
                                                                   AActionType );
            }

        List<ModelActionPair> IModelHelpers.GetAvailableActions ( IContact AContact,
                                                                  FacilityType AActionType )
            {
            return ( this as IModelHelpers ).GetAvailableActions ( ( this as IModelHelpers ).GetAllContactEntries ( AContact ),
                                                                   AActionType );
            }

        List<ModelActionPair> IModelHelpers.GetAvailableActions ( IContactEntry AContactEntry,
                                                                  ServiceType AActionType )
            {
            List<ModelActionPair> available_actions = new List<ModelActionPair> ( );

            // Candidate facilities come from the host by service type; only those whose Consumes
            // accepts the entry yield a pair.
            foreach ( var facility in _model.GetFacilitiesByServiceType ( AActionType ) )
                {
                if ( facility.Consumes ( AContactEntry ) )
                    {
                    available_actions.Add ( new ModelActionPair ( facility, AContactEntry ) );
                    }
                }

            return available_actions;
            }

        List<ModelActionPair> IModelHelpers.GetAvailableActions ( IContactEntry AContactEntry,
                                                                  FacilityType AActionType )
            {
            List<ModelActionPair> available_actions = new List<ModelActionPair> ( );

            // Same filter, but the candidates come from the host's facilities of this facility
            // type.
            foreach ( var facility in _model.Facilities ( AActionType ) )
                {
                if ( facility.Consumes ( AContactEntry ) )
                    {
                    available_actions.Add ( new ModelActionPair ( facility, AContactEntry ) );
                    }
                }

            return available_actions;
            }

        List<ModelActionPair> IModelHelpers.GetAvailableActions ( IEnumerable<IContactEntry> AContactEntryList,
                                                                  FacilityType AActionType )
            {
            List<ModelActionPair> available_actions = new List<ModelActionPair> ( );

            // Results are concatenated in entry order, so one facility can appear once per entry
            // that it consumes.
            foreach ( var entry in AContactEntryList )
                {
                available_actions.AddRange ( ( this as IModelHelpers ).GetAvailableActions ( entry, AActionType ) );
                }


            return available_actions;
            }

        List<ModelActionPair> IModelHelpers.GetAvailableActions ( IEnumerable<IContactEntry> AContactEntryList,
                                                                  ServiceType AActionType )
            {
            List<ModelActionPair> available_actions = new List<ModelActionPair> ( );

            foreach ( var entry in AContactEntryList )
                {
                available_actions.AddRange ( ( this as IModelHelpers ).GetAvailableActions ( entry, AActionType ) );
                }


            return available_actions;
            }

        #endregion

        public ModelHelpers ( IPhoneStarHost AModel )
            {
            if ( AModel == null )
                {
                throw new ArgumentNullException ( "ModelHelpers.ctor" );
                }
            else
                {
                _model = AModel;
                }
            }
        }
    }
