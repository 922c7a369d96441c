using System;
using System.Windows;
using NationalInstruments.Core;

namespace NationalInstruments.InstrumentFramework.Camera.Resources
{
    /// <summary>
    ///   A class that returns image resources.
    /// </summary>
    [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
    public class NineGridImages
    {
        /// <summary>
        ///   Strongly-typed resource path for the image:
        ///   resources/ninegridimages/camera_16x16.xml.
        /// </summary>
        public const string camera_16x16Source = "resources/ninegridimages/camera_16x16.xml";

        /// <summary>
        ///   Strongly-typed resource path for the image:
        ///   resources/ninegridimages/camera_255x100.xml.
        /// </summary>
        public const string camera_255x100Source = "resources/ninegridimages/camera_255x100.xml";

        /// <summary>
        ///   Strongly-typed resource path for the image:
        ///   resources/ninegridimages/camera_dropdown_16x16.xml.
        /// </summary>
        public const string camera_dropdown_16x16Source = "resources/ninegridimages/camera_dropdown_16x16.xml";

        /// <summary>
        ///   Strongly-typed resource path for the image:
        ///   resources/ninegridimages/camera_24x24.xml.
        /// </summary>
        public const string camera_24x24Source = "resources/ninegridimages/camera_24x24.xml";

        /// <summary>
        ///   Strongly-typed resource path for the image:
        ///   resources/ninegridimages/camera_40x40.xml.
        /// </summary>
        public const string camera_40x40Source = "resources/ninegridimages/camera_40x40.xml";

        private NineGridImages()
        {
        }

        /// <summary>
        ///   Returns the <see cref = "NineGridData" /> with the given name
        ///   contained in this assembly.
        /// </summary>
        /// <param name = "name">Relative URI for the asset</param>
        /// <returns><see cref = "NineGridData" /> read from the resource,
        ///   or null if it could not be read.
        /// </returns>
        public static NineGridData? GetResource(string name)
        {
            Uri uri = ResourceHelpers.MakeResourceUri(typeof(NineGridImages), name);
            var ret = NineGridData.FromUri(uri);
            if (ret is null)
            {
                return null;
            }
            ret.HorizontalAlignment = HorizontalAlignment.Stretch;
            ret.VerticalAlignment = VerticalAlignment.Stretch;
            return ret;
        }
        
        /// <summary>
        ///   Returns the picture for the image at resources/ninegridimages/camera_16x16.xml.
        /// </summary>
        public static NineGridData? camera_16x16
        {
            get { return GetResource(camera_16x16Source); }
        }

        /// <summary>
        ///   Returns the picture for the image at resources/ninegridimages/camera_255x100.xml.
        /// </summary>
        public static NineGridData? camera_255x100
        {
            get { return GetResource(camera_255x100Source); }
        }

        /// <summary>
        ///   Returns the picture for the image at resources/ninegridimages/camera_dropdown_16x16.xml.
        /// </summary>
        public static NineGridData? camera_dropdown_16x16
        {
            get { return GetResource(camera_dropdown_16x16Source); }
        }

        /// <summary>
        ///   Returns the picture for the image at resources/ninegridimages/camera_24x24.xml.
        /// </summary>
        public static NineGridData? camera_24x24
        {
            get { return GetResource(camera_24x24Source); }
        }

        /// <summary>
        ///   Returns the picture for the image at resources/ninegridimages/camera_40x40.xml.
        /// </summary>
        public static NineGridData? camera_40x40
        {
            get { return GetResource(camera_40x40Source); }
        }
    }
}
