namespace ZentaTor.BriraTia.Model.Services
{
    /// <summary>
    /// State of the connection to a service's API: not yet known, working, going down, down.
    /// </summary>
    public enum ServiceAPIState
    {
        ApiUnknownState,
        Operating,
        Faulting,
        Faulted
    }
}
