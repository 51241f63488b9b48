using System.Collections.Generic;

namespace ZentaTor.BriraTia.Model.Contacts
{
    /// <summary>
    /// The provider merging all others; it keeps the associations between contacts, their names
    /// and which contacts are prime. Compare orders contacts as its list does.
    /// </summary>
    public interface IRootContactProvider : IContactProvider, IComparer<IContact>
    {
        IAmalgamatedContact CreateAssociation(IContact ContactA, IContact ContactB, bool AAmalgamatedContactShouldBePrime);
        void DeleteAssociations(IAmalgamatedContact AAmalgamatedContact);
        void SetAmalgamationName(IAmalgamatedContact AAmalgamatedContact, IName ANewName);
        bool IsAssociation(IContact AAmalgamatedContact);
        bool IsPrime(string AContactUniqueIdentifier);

        event PrimeStatusChangedEventHandlerDelegate PrimeStatusChanged;
    }
}
