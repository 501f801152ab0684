using System;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media.Imaging;

namespace Zalretec.KMM.UI.WPF.Views
{
    /// <summary>
    /// Splash window shown while the application is loading.
    /// </summary>
    public partial class SplashWindow : Window
    {
        #region Constructors

        public SplashWindow()
        {
            InitializeComponent();
            LogoImage.Source = ToBitmapSource(Properties.Resources.oblerix_logo);
        }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// Version text shown below the logo.
        /// </summary>
        public string VersionString
        {
            get { return VersionTextBlock.Text; }
            set { VersionTextBlock.Text = value; }
        }

        #endregion Properties

        #region Methods

        /// <summary>
        /// Converts a bitmap of the resources into an image source.
        /// </summary>
        internal static BitmapSource ToBitmapSource(System.Drawing.Bitmap bitmap)
        {
            if (bitmap == null)
            {
                // A null bitmap gives a null source.
                return null;
            }

            // GetHbitmap creates a GDI bitmap that the caller must free. The finally block deletes
            // it even if the conversion throws.
            IntPtr handle = bitmap.GetHbitmap();
            try
            {
                // The returned source holds its own copy of the pixels, so the handle can be
                // deleted right after.
                return Imaging.CreateBitmapSourceFromHBitmap(handle, IntPtr.Zero, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
            }
            finally
            {
                DeleteObject(handle);
            }
        }

        [System.Runtime.InteropServices.DllImport("gdi32.dll")]
        private static extern bool DeleteObject(IntPtr hObject);

        #endregion Methods
    }
}
