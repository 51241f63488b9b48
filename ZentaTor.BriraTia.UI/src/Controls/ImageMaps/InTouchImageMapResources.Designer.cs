namespace ZentaTor.BriraTia.UI.Controls.ImageMaps {
    /// <summary>
    ///   A strongly-typed resource class for the presence and control-bar images
    ///   (InTouchImageMapResources.resx).
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class InTouchImageMapResources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        internal InTouchImageMapResources() {
        }
        
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    resourceMan = new global::System.Resources.ResourceManager("ZentaTor.BriraTia.UI.Controls.ImageMaps.InTouchImageMapResources", typeof(InTouchImageMapResources).Assembly);
                }
                return resourceMan;
            }
        }
        
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }

        internal static System.Drawing.Bitmap aboutButton {
            get {
                object obj = ResourceManager.GetObject("aboutButton", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap black32 {
            get {
                object obj = ResourceManager.GetObject("black32", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap black8 {
            get {
                object obj = ResourceManager.GetObject("black8", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap blue32 {
            get {
                object obj = ResourceManager.GetObject("blue32", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap blue8 {
            get {
                object obj = ResourceManager.GetObject("blue8", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap blueBusy32 {
            get {
                object obj = ResourceManager.GetObject("blueBusy32", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap blueBusy8 {
            get {
                object obj = ResourceManager.GetObject("blueBusy8", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap blueDND32 {
            get {
                object obj = ResourceManager.GetObject("blueDND32", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap blueDND8 {
            get {
                object obj = ResourceManager.GetObject("blueDND8", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap blueIdle32 {
            get {
                object obj = ResourceManager.GetObject("blueIdle32", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap blueIdle8 {
            get {
                object obj = ResourceManager.GetObject("blueIdle8", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap blueUnavailable32 {
            get {
                object obj = ResourceManager.GetObject("blueUnavailable32", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap blueUnavailable8 {
            get {
                object obj = ResourceManager.GetObject("blueUnavailable8", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap error {
            get {
                object obj = ResourceManager.GetObject("error", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap helpButton {
            get {
                object obj = ResourceManager.GetObject("helpButton", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap msnAppearOffline {
            get {
                object obj = ResourceManager.GetObject("msnAppearOffline", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap msnAway {
            get {
                object obj = ResourceManager.GetObject("msnAway", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap msnBeRightBack {
            get {
                object obj = ResourceManager.GetObject("msnBeRightBack", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap msnBusy {
            get {
                object obj = ResourceManager.GetObject("msnBusy", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap msnError {
            get {
                object obj = ResourceManager.GetObject("msnError", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap msnIdle {
            get {
                object obj = ResourceManager.GetObject("msnIdle", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap msnInACall {
            get {
                object obj = ResourceManager.GetObject("msnInACall", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap msnOffline {
            get {
                object obj = ResourceManager.GetObject("msnOffline", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap msnOnline {
            get {
                object obj = ResourceManager.GetObject("msnOnline", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap msnOutToLunch {
            get {
                object obj = ResourceManager.GetObject("msnOutToLunch", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap skypeAvailable {
            get {
                object obj = ResourceManager.GetObject("skypeAvailable", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap skypeAway {
            get {
                object obj = ResourceManager.GetObject("skypeAway", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap skypeDoNotDisturb {
            get {
                object obj = ResourceManager.GetObject("skypeDoNotDisturb", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap skypeError {
            get {
                object obj = ResourceManager.GetObject("skypeError", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap skypeOffline {
            get {
                object obj = ResourceManager.GetObject("skypeOffline", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap skypeOnline {
            get {
                object obj = ResourceManager.GetObject("skypeOnline", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap skypeQuestion {
            get {
                object obj = ResourceManager.GetObject("skypeQuestion", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap wizardButton {
            get {
                object obj = ResourceManager.GetObject("wizardButton", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap yellow32 {
            get {
                object obj = ResourceManager.GetObject("yellow32", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap yellow8 {
            get {
                object obj = ResourceManager.GetObject("yellow8", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap yellowBusy32 {
            get {
                object obj = ResourceManager.GetObject("yellowBusy32", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap yellowBusy8 {
            get {
                object obj = ResourceManager.GetObject("yellowBusy8", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap yellowDND32 {
            get {
                object obj = ResourceManager.GetObject("yellowDND32", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap yellowDND8 {
            get {
                object obj = ResourceManager.GetObject("yellowDND8", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap yellowIdle32 {
            get {
                object obj = ResourceManager.GetObject("yellowIdle32", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap yellowIdle8 {
            get {
                object obj = ResourceManager.GetObject("yellowIdle8", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap yellowUnavailable32 {
            get {
                object obj = ResourceManager.GetObject("yellowUnavailable32", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap yellowUnavailable8 {
            get {
                object obj = ResourceManager.GetObject("yellowUnavailable8", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
    }
}
