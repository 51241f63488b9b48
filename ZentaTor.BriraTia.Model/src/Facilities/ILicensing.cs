/*
 * A licensing facility: whether the program may run, and a change event.
 */
using System;

namespace ZentaTor.BriraTia.Model.Facilities
{
    public interface ILicensing : IFacility
    {
        bool IsAllowedToRun { get; }
        event EventHandler LicenceChanged;
    }
}
