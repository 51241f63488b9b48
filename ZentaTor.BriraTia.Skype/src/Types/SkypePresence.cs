using SkypeClient;

namespace ZentaTor.BriraTia.Skype.Types
{
   /// <summary>
   /// A Skype contact's presence. Values mirror the client's ClientStatus, so casting between the
   /// two keeps the meaning.
   /// </summary>
   public enum SkypePresence
   {
      Unknown = ClientStatus.Unknown,
      Offline = ClientStatus.Offline,
      Online = ClientStatus.Online,
      Away = ClientStatus.Away,
      NotAvailable = ClientStatus.NotAvailable,
      DoNotDisturb = ClientStatus.DoNotDisturb,
      Invisible = ClientStatus.Invisible,
      Busy = ClientStatus.Busy
   }
}
