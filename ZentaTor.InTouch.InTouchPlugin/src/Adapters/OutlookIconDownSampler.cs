using System.Linq;
using System.Drawing;
using System.IO;
using System.Drawing.Imaging;
using stdole;

namespace ZentaTor.InTouch.InTouchPlugin.Adapters
{
    //http://www.codeproject.com/KB/GDI-plus/CsTranspTutorial2.aspx?fid=92052&df=900&mpp=50&noise=3&sort=Position&view=Quick&select=1293255

    public class OutlookIconDownSampler: System.Windows.Forms.AxHost
    {
        private Image _originalImage;
        private Bitmap _downSampledImage;
        private Bitmap _mask;

        /// <summary>
        /// Builds the plain image and the mask at once; the base AxHost is used for its picture
        /// conversion helpers.
        /// </summary>
        public OutlookIconDownSampler(Image original_image) :
            base("624e4df6-db20-492a-a739-81dd712ee4ef") // clsid for pic
        {
            _originalImage = original_image;

            DownSample();
        }

        #region Properties

        public Image OriginalImage
        {
            get
            {
                return _originalImage;
            }
        }

        /// <summary>
        /// Each read builds a new IPictureDisp from the stored bitmap.
        /// </summary>
        public IPictureDisp DownSampledImage
        {
            get
            {
                return GetIPictureDispFromPicture(_downSampledImage) as IPictureDisp;
            }
        }

        /// <summary>
        /// White marks transparent pixels and black marks opaque ones, as built in DownSample.
        /// </summary>
        public IPictureDisp Mask
        {
            get
            {
                return GetIPictureDispFromPicture(_mask) as IPictureDisp; ;
            }
        }

        #endregion

        #region down sample function

        /// <summary>
        /// Replaces image with an 8-bit GIF copy and returns the colour made transparent, or
        /// Color.Empty if there was none.
        /// </summary>
        public static Color DownSample(ref Image image)
        {
            // if there is no image, do nothing
            if (image == null)
            {
                return Color.Empty;
            }

            // if image is already 8bit, do nothing
            if (image.PixelFormat != PixelFormat.Format8bppIndexed)
            {
                // make a copy of the original image
                Bitmap oldImage = new Bitmap(image);

                // save the location of the first transparent pixel in the original image
                Point pt = new Point(-1, -1);
                bool isTransparentPixelFound = false;
                for (int i = 0; i < oldImage.Width; i++)
                {
                    // Columns are scanned one at a time from the top, so for each x every y is
                    // checked before moving on.
                    for (int j = 0; j < oldImage.Height; j++)
                    {
                        Color pixel = oldImage.GetPixel(i, j);
                        if (pixel == Color.Transparent || pixel.A == 0)
                        {
                            pt = new Point(i, j);
                            isTransparentPixelFound = true;
                            break;
                        }
                    }

                    if (isTransparentPixelFound == true)
                    {
                        break;
                    }
                }

                // save image as a GIF using an in-memory stream
                MemoryStream stream = new MemoryStream();
                // Saving as GIF brings the image down to a 256-colour palette.
                image.Save(stream, ImageFormat.Gif);

                // create an 8-bit bitmap from the stream containing the GIF file
                Bitmap newImage = new Bitmap(stream);

                // return the result and make sure the original reference to the calling program stays valid
                image = newImage;

                // make the transparent color in the new image the same as the one in the old image
                if (isTransparentPixelFound == true)
                {
                    // Reading the colour at the same point after conversion gives its palette
                    // colour, which may differ from the original.
                    Color transparentColor = newImage.GetPixel(pt.X, pt.Y);
                    // Every pixel of that palette colour becomes transparent, not only the first
                    // one found.
                    newImage.MakeTransparent(transparentColor);

                    // return the transparent color
                    return transparentColor;
                }
                else
                {
                    return Color.Empty;
                }
            }

            // else, do nothing
            return Color.Empty;
        }
        #endregion

        #region down sample functions

        /// <summary>
        /// A null original leaves both the image and the mask null, so the picture properties have
        /// nothing to convert.
        /// </summary>
        private void DownSample()
        {
            
            // if there is no image, nullify internal images
            if (_originalImage == null)
            {
                _downSampledImage = null;
                _mask = null;
                return;
            }

            // make a copy of the orignal image as Bitmap
            Bitmap bitmap = new Bitmap(_originalImage);
            
            // initialize mask
            _mask = new Bitmap(_originalImage.Width, _originalImage.Height);

            // iterate over original image pixels to populate mask
            for (int x = 0; x < bitmap.Width; x++)
            {
                for (int y = 0; y < bitmap.Height; y++)
                {
                    Color temp = bitmap.GetPixel(x, y);

                    // Any pixel with alpha 0 counts as transparent, whatever its RGB.
                    if ((temp == Color.Transparent) || (temp.A == 0))
                    {
                        
                        _mask.SetPixel(x, y, Color.White);
                        
                    }
                    else
                    {
                        _mask.SetPixel(x, y, Color.Black);
                    }
                }
            }

            // down-sample original image
            MemoryStream stream = new MemoryStream();
            // The GIF copy loses alpha, so transparency has to come from _mask.
            _originalImage.Save(stream, ImageFormat.Gif);
            _downSampledImage = new Bitmap(stream);
        }
         #endregion
        
    }
}
