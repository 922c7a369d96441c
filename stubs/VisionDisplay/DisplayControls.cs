// Stand-in for the image display controls (WPF): the display keeps the image it was given and the
// selected tool; no image processing of the real controls is rebuilt.
using System;
using System.Windows.Controls;

namespace NationalInstruments.VisionCommon
{
    /// <summary>The tools of the display's tool bar.</summary>
    public enum ToolbarTool
    {
        /// <summary>No tool.</summary>
        NoTool,

        /// <summary>Pans the image.</summary>
        PanTool,

        /// <summary>Zooms in.</summary>
        ZoomInTool,

        /// <summary>Zooms out.</summary>
        ZoomOutTool,

        /// <summary>Shows the image at 100%.</summary>
        Zoom1To1Tool,

        /// <summary>Fits the image to the display.</summary>
        ZoomToFitTool,

        /// <summary>Saves the image.</summary>
        SaveImageTool,
    }

    /// <summary>Shows an image.</summary>
    public class DisplayControl : Control
    {
        /// <summary>Gets or sets the selected tool.</summary>
        public ToolbarTool SelectedTool { get; set; }

        /// <summary>Gets the image last given.</summary>
        public IntPtr Image { get; private set; }

        /// <summary>Shows the image at the address.</summary>
        public void UpdateImageExternal(IntPtr image)
        {
            Image = image;
            InvalidateVisual();
        }
    }

    /// <summary>Shows information about the displayed image.</summary>
    public class ImageInformationControl : Control
    {
    }
}
