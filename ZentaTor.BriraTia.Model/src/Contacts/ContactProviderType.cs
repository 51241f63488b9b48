namespace ZentaTor.BriraTia.Model.Contacts
{
    /// <summary>
    /// Which provider a contact comes from. The names are written into the contacts caches and
    /// the phone number overrides, so each keeps its spelling. None: no provider.
    /// </summary>
    public enum ContactProviderType
    {
        None,
        Root,
        LanCte,
        OUTLOOK,
        cptMSN,
        Skype
    }
}
