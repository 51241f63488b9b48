namespace ZentaTor.BriraTia.UI.Controls.Calls
{
    /// <summary>
    /// The state mark a CallView shows in front of the caller.
    /// </summary>
    public enum CallStateIcons
    {
        Idle,
        Ringing,
        InCall,
        Hold
    }
}
