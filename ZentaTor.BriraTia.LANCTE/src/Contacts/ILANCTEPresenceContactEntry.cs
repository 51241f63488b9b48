using System;
using System.Collections;
using ZentaTor.BriraTia.Model.Patterns;
using ZentaTor.BriraTia.Model.Contacts;
using ZentaTor.BriraTia.LANCTE.Service;
using clr_CteApi;

namespace ZentaTor.BriraTia.LANCTE.Contacts
{    
    /// <summary>
    /// An interface for all LANCTE ContactEntries.    
    /// <s>
    /// BcmDeviceContacts may have a presence.
    /// Presence includes the presence state and a Hint.
    /// Presence states for a single device include:
    /// <list type="bullet">
    ///   <item>NotInitialized - presence state is known to be or will be available after the Monitor operation.</item>
    ///   <item>DoNotDisturb - DB DND is in effect.</item>
    ///   <item>CallForward - DB CFA is in effect.</item>
    ///   <item>Ringing - incoming call.</item>
    ///   <item>OnCall - outgoing call.</item>
    ///   <item>TransferInProgress  - transfer in progress don't know what to do here</item>
    /// </list> 
    /// Hints:
    /// <list type="bullet">
    ///   <item>If state is DND we'll put here "Forwarded to &lt;para&gt;name/number stored in BcmDevice.CfaNumber&lt;/para&gt;".</item>
    ///   <item>If state is CFA we'll put here "Do not disturb".</item>
    /// </list>    
    /// <para>
    /// Whenever a LANCTEPresenceContactEntry reports that its presence has changed, all observers 
    /// that observe its visitation 
    /// (a LANCTEPresenceContactEntryList) should, upon updating
    /// enqueue an event to the wf runtime. The event should be regonizable by all
    /// XGUI workflow instances serving incoming calls, because the ContactSelectActivity
    /// enters the Input list state which is listening to presence update
    /// </para>
    /// </s>
    /// </summary>
    public interface ILANCTEPresenceContactEntry : IAcceptsVisitor, IContactEntry, IAcceptsContactEntryVisitor, IEqualityComparer
    {
        /// <summary>
        /// Presence state of the device behind this entry; observers are told when it changes.
        /// </summary>
        BcmDevicePresenceState State { get; }        

        /// <summary>
        /// Display text that goes with State, such as the forward target or a do not disturb note.
        /// </summary>
        String Hint { get; }

    }
}
