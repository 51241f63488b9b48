using System;

namespace ZentaTor.BriraTia.Model.Facilities.Telephony
{
    /// <summary>
    /// What can be done with a call in its current state; callers OR them into one mask.
    /// </summary>
    [Flags]
    public enum TelephonyCapability
    {
        Answer = 1,
        Hangup = 2,
        Hold = 4,
        Unhold = 8,
        Transfer = 16,
        BlindTransfer = 32,
        ConsultativeTransfer = 64,
        Divert = 128,
        Park = 256,
        Unpark = 512,
        SendDtmf = 1024
    }
}
