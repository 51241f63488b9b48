namespace ZentaTor.BriraTia.Skype.Types
{
   /// <summary>
   /// A plain copy of one contact of the client's list, safe to hand to the main thread.
   /// </summary>
   public class SkypeIntermediateContact
   {
      public string SigninName;
      public string FriendlyName;
      public SkypePresence Status;
   }
}
