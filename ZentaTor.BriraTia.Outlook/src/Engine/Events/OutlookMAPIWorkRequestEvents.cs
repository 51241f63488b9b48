namespace ZentaTor.BriraTia.Outlook.Engine.Events
{
    using MAPI33;

    /// <summary>
    /// Callback method to be implmented For clients put on the work queue.
    /// </summary>
    internal delegate void OOMFolderWrapperWorkRequestEvent(MAPIFolderWrapper folderwrapper);
    /// <summary>
    /// Carries the identifier of one contact together with the folder that holds it.
    /// </summary>
    internal delegate void OOMFolderWrapperContactWorkRequestEvent(ENTRYID contactid,MAPIFolderWrapper folderwrapper);
}
