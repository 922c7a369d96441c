using System;
using System.Windows;
using System.Windows.Media.Imaging;
using System.IO;

namespace NationalInstruments.InstrumentFramework.Camera.Resources
{
    /// <summary>
    ///   A class that returns image resources.
    /// </summary>
    [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
    public class Images
    {
        /// <summary>
        ///   Strongly-typed resource path for the image:
        ///   resources/images/zoom100_16x16.png.
        /// </summary>
        public const string Zoom100_16x16Source = "resources/images/zoom100_16x16.png";

        /// <summary>
        ///   Strongly-typed resource path for the image:
        ///   resources/images/zoomout_16x16.png.
        /// </summary>
        public const string ZoomOut_16x16Source = "resources/images/zoomout_16x16.png";

        /// <summary>
        ///   Strongly-typed resource path for the image:
        ///   resources/images/zoomtofit_16x16.png.
        /// </summary>
        public const string ZoomToFit_16x16Source = "resources/images/zoomtofit_16x16.png";

        /// <summary>
        ///   Strongly-typed resource path for the image:
        ///   resources/images/pan_16x16.png.
        /// </summary>
        public const string Pan_16x16Source = "resources/images/pan_16x16.png";

        /// <summary>
        ///   Strongly-typed resource path for the image:
        ///   resources/images/camera_32x32.png.
        /// </summary>
        public const string camera_32x32Source = "resources/images/camera_32x32.png";

        /// <summary>
        ///   Strongly-typed resource path for the image:
        ///   resources/images/zoomin_16x16.png.
        /// </summary>
        public const string ZoomIn_16x16Source = "resources/images/zoomin_16x16.png";

        /// <summary>
        ///   Strongly-typed resource path for the image:
        ///   resources/images/saveimage_16x16.png.
        /// </summary>
        public const string SaveImage_16x16Source = "resources/images/saveimage_16x16.png";

        /// <summary>
        ///   Strongly-typed resource path for the image:
        ///   resources/images/camera_16x16.png.
        /// </summary>
        public const string camera_16x16Source = "resources/images/camera_16x16.png";

        /// <summary>
        ///   Strongly-typed resource path for the image:
        ///   resources/images/refreshattributes_16x16.png.
        /// </summary>
        public const string RefreshAttributes_16x16Source = "resources/images/refreshattributes_16x16.png";

        private Images()
        {
        }

        /// <summary>
        ///   Returns the <see cref = "BitmapImage" /> with the given name
        ///   contained in this assembly.
        /// </summary>
        /// <param name = "name">Relative URI for the asset</param>
        /// <returns><see cref = "BitmapImage" /> read from resource stream.
        ///   Or, null if unable to read asset for any reason (I/O error, access denied, etc).
        /// </returns>
        /// <remarks>
        ///   Return value will be Frozen for cross-thread access.
        /// </remarks>
        public static BitmapImage? GetResource(string name)
        {
            Uri uri = ResourceHelpers.MakeResourceUri(typeof(Images), name);
            Stream stream;
            try
            {
                stream = Application.GetResourceStream(uri).Stream;
            }
            catch (IOException)
            {
                return null;
            }
            var bitmap = new BitmapImage();
            bitmap.BeginInit();
            bitmap.StreamSource = stream;
            bitmap.EndInit();
            bitmap.Freeze();
            return bitmap;
        }
        
        /// <summary>
        ///   Returns the picture for the image at resources/images/zoom100_16x16.png.
        /// </summary>
        public static BitmapImage? Zoom100_16x16
        {
            get { return GetResource(Zoom100_16x16Source); }
        }

        /// <summary>
        ///   Returns the picture for the image at resources/images/zoomout_16x16.png.
        /// </summary>
        public static BitmapImage? ZoomOut_16x16
        {
            get { return GetResource(ZoomOut_16x16Source); }
        }

        /// <summary>
        ///   Returns the picture for the image at resources/images/zoomtofit_16x16.png.
        /// </summary>
        public static BitmapImage? ZoomToFit_16x16
        {
            get { return GetResource(ZoomToFit_16x16Source); }
        }

        /// <summary>
        ///   Returns the picture for the image at resources/images/pan_16x16.png.
        /// </summary>
        public static BitmapImage? Pan_16x16
        {
            get { return GetResource(Pan_16x16Source); }
        }

        /// <summary>
        ///   Returns the picture for the image at resources/images/camera_32x32.png.
        /// </summary>
        public static BitmapImage? camera_32x32
        {
            get { return GetResource(camera_32x32Source); }
        }

        /// <summary>
        ///   Returns the picture for the image at resources/images/zoomin_16x16.png.
        /// </summary>
        public static BitmapImage? ZoomIn_16x16
        {
            get { return GetResource(ZoomIn_16x16Source); }
        }

        /// <summary>
        ///   Returns the picture for the image at resources/images/saveimage_16x16.png.
        /// </summary>
        public static BitmapImage? SaveImage_16x16
        {
            get { return GetResource(SaveImage_16x16Source); }
        }

        /// <summary>
        ///   Returns the picture for the image at resources/images/camera_16x16.png.
        /// </summary>
        public static BitmapImage? camera_16x16
        {
            get { return GetResource(camera_16x16Source); }
        }

        /// <summary>
        ///   Returns the picture for the image at resources/images/refreshattributes_16x16.png.
        /// </summary>
        public static BitmapImage? RefreshAttributes_16x16
        {
            get { return GetResource(RefreshAttributes_16x16Source); }
        }
    }
}
