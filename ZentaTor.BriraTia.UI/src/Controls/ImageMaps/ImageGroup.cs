/*
 * Pairs two images given once at construction and exposes them read-only as Img8 and Img32;
 * nothing here checks them for null.
 */
using System.Drawing;

namespace ZentaTor.BriraTia.UI.Controls.ImageMaps
{
    public class ImageGroup {
        private Image _img8;
        private Image _img32;

        public Image Img8 {
            get {
                return this._img8;
            }
        }

        public Image Img32 {
            get {
                return this._img32;
            }
        }

        public ImageGroup( Image img8, Image img32 ) {
           this._img8 =img8;
           this._img32=img32;
        }
    }
}
