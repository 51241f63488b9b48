namespace ZentaTor.BriraTia.Model.Services
{
    /// <summary>
    /// Whether a service (or a contact provider fed by it) can be used. Unavailable is the default.
    /// </summary>
    public enum ServiceAvailabilityStatus
    {
        Unavailable,
        Available
    }
}
