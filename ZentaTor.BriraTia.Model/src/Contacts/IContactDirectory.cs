namespace ZentaTor.BriraTia.Model.Contacts
{
    /// <summary>
    /// A searchable catalogue of a provider's contacts, with the set of contacts included in it.
    /// </summary>
    public interface IContactDirectory
    {
        bool IsIncluded(IContact contact);
        bool Exclude(IContact contact);
        void SaveIncludedContacts();

        bool EditsContact(IContact contact);
        void EditContact(IContact contact);
    }
}
