namespace ZentaTor.BriraTia.Skype.Types
{
   /// <summary>
   /// The signed-in user's own Skype presence. Unknown means no status is known; Hidden is the
   /// user's invisible status.
   /// </summary>
   public enum SkypeUserPresence
   {
      Unknown,
      Offline,
      Online,
      Away,
      NotAvailable,
      DoNotDisturb,
      Hidden,
      SkypeMe,
      Down,
      UnknownImpossibleInTheory
   }
}
