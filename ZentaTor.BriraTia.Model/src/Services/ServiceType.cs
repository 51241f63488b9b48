namespace ZentaTor.BriraTia.Model.Services
{
    /// <summary>
    /// The kind of service a node of the host's service tree holds.
    /// </summary>
    public enum ServiceType
    {
        LANCTE,
        Outlook,
        MSN,
        Skype,
        SMS
    }
}
