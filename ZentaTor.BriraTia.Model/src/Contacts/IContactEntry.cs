namespace ZentaTor.BriraTia.Model.Contacts
{
    /// <summary>
    /// One line of a contact: a phone number, an address, a presence, ...
    /// </summary>
    public interface IContactEntry
    {
        IUnassociatedContact ParentContact { get; }
        string EntryTitle_LocalizationID { get; }
        bool ContainsSubstring(string ASearchString);
    }
}
