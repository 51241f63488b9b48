/*
 * Signature of PrimeStatusChanged: which contact changed, and whether it is now prime.
 */
namespace ZentaTor.BriraTia.Model.Contacts
{
    public delegate void PrimeStatusChangedEventHandlerDelegate(IRootContactProvider Sender, string AUniqueIdentifier, bool IsPrime);
}
