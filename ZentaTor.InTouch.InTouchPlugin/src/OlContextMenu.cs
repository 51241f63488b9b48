/*
 * Gives six Outlook context menu kinds explicit numbers from zero to five, and declares a delegate
 * that receives an Outlook property pages collection.
 */
using Outlook = Microsoft.Office.Interop.Outlook;

namespace ZentaTor.InTouch.InTouchPlugin
{
    public enum OlContextMenu
    {
        olItemContextMenu = 0,
        olViewContextMenu = 1,
        olFolderContextMenu = 2,
        olAttachmentContextMenu = 3,
        olStoreContextMenu = 4,
        olShortcutContextMenu = 5
    }

    public delegate void OptionsPagesAddDelegate(Outlook.PropertyPages Pages);
}
