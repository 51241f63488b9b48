namespace ZentaTor.BriraTia.Model.Contacts
{
    /// <summary>
    /// A contact merged from associated contacts of one or more providers.
    /// </summary>
    public interface IAmalgamatedContact : IContact
    {
    }
}
