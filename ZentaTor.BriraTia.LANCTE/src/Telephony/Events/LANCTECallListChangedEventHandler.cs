using System;
namespace ZentaTor.BriraTia.LANCTE.Telephony.Events
{

    #region CallList Events



    /// <summary>
    /// Delegate
    /// </summary>
    /// <param name="call"></param>
    public delegate void LANCTECallListChangedEventHandler( LANCTECall call );

    #endregion CallList Events
}
