using ZentaTor.BriraTia.Model.Contacts;

namespace ZentaTor.BriraTia.Outlook.Contacts
{
    /// <summary>
    /// The Outlook part's contact provider, as other parts pick it out among the providers.
    /// </summary>
    public interface IOutlookContactProvider : IContactProvider
    {
    }
}
