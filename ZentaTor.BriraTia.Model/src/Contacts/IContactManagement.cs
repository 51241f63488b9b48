using System;

namespace ZentaTor.BriraTia.Model.Contacts
{
    /// <summary>
    /// The part of a contact that providers and collections work with (sorting, merging, saving).
    /// </summary>
    public interface IContactManagement
    {
        bool Marked { get; set; }
        ContactBase SerializationObject { get; }
        string SortKey { get; }
        string NonPrimeSortKeyPrefix();
        void AssignFrom(IContact ASource);

        event EventHandler SortKeyChanged;
    }
}
