/*
 * Immutable event data holding the presence image before and after a change; the constructor sets
 * both once, they are exposed read-only, and either may be null.
 */
using System;
using System.Drawing;

namespace ZentaTor.BriraTia.UI.Presenters.Contacts.Events
{
    public class UpdatePresenceEventArgs : EventArgs
    {
        private Image _oldImage;

        private Image _newImage;

        public Image OldImage
        {
            get { return this._oldImage; }
        }

        public Image NewImage
        {
            get { return this._newImage; }
        }

        public UpdatePresenceEventArgs(Image old_image, Image new_image)
        {
            this._oldImage = old_image;
            this._newImage = new_image;
        }
    }
}
