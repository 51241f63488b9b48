using ZentaTor.BriraTia.Skype.Types;

namespace ZentaTor.BriraTia.Skype.Contacts.Events {
   /// <summary>
   /// Each delegate receives a SkypeIntermediateContact copy, never the client's own object.
   /// </summary>
   public delegate void SkypeContactChanged(ISkypeService sender, SkypeIntermediateContact contact);
   public delegate void SkypeMyStatusChanged(ISkypeService sender, SkypeUserPresence newState);
}
