namespace ZentaTor.BriraTia.Model.Contacts
{
    /// <summary>
    /// A contact that takes a new entry into its list when the entry is constructed for it.
    /// </summary>
    public interface IEntryParentContact : IUnassociatedContact
    {
        void AddEntry(IContactEntry ANewEntry);
    }
}
