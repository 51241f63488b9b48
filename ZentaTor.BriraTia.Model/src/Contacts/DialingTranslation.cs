namespace ZentaTor.BriraTia.Model.Contacts
{
    /// <summary>
    /// How a number was made dialable: left as it is, given the intra-company prefix, or
    /// translated by TAPI.
    /// </summary>
    public enum DialingTranslation
    {
        None,
        IntracompanyPrefix,
        TAPITranslation
    }
}
