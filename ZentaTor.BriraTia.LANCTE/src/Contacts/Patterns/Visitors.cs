using ZentaTor.BriraTia.Model.Patterns;
using ZentaTor.BriraTia.Model.Contacts;


namespace ZentaTor.BriraTia.LANCTE.Contacts.Patterns
{
    #region LANCTE 

    /// <summary>
    /// LANCTE Assembly ContactEntry (Root) Visitor - abstract factory method implemntation on ContactEngries.
    /// </summary>
    public interface ILANCTEAssembly_ContactEntryVisitor : ZentaTor.BriraTia.Model.Patterns.IVisitor
    {
        #region Contact Entries

        /// <summary>
        /// Double dispatch entry for the concrete presence entry type.
        /// </summary>
        void Visit( LANCTEPresenceContactEntry AContactEntry );
   
        #endregion Contact Entries
    }

    #endregion LANCTE








    #region LANCTE Presence

    /// <summary>
    /// LANCTEPresenceContactEntry Visitor - abstract factory method Presence implemntation on ContactEntries.
    /// </summary>
    public interface ILANCTEPresenceContactEntryVisitor
    {
        /// <summary>
        /// Takes the interface so visitors work with any presence entry implementation.
        /// </summary>
        void Visit( ILANCTEPresenceContactEntry contact_entry );
    }

    #endregion LANCTE Presence
}
