/*
 * Registers the camera as an instrument kind. InstrumentFactory is exported under the camera's
 * unlocalized name and supplies its display strings, icons and capability flags. CreateInstrument
 * passes the construction parameters to Internal.Instrument. DynamicHelpSource is an IHelpSource
 * whose help text can be given at construction or set later; its domain and identifier are always
 * empty.
 */
using NationalInstruments.Composition;
using NationalInstruments.Core;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows.Media;

namespace NationalInstruments.InstrumentFramework.Camera
{
    public class DynamicHelpSource : IHelpSource
    {
        /// <summary>
        /// The parameterless form starts with an empty string rather than null, so HelpText reads
        /// as empty until a text is assigned.
        /// </summary>
        public DynamicHelpSource()
        {
            HelpText = string.Empty;
        }

        public DynamicHelpSource(string helpText)
        {
            HelpText = helpText;
        }

        public string HelpText { get; set; }

        public string Domain { get { return string.Empty; } }

        public string Identifier { get { return string.Empty; } }

        /// <summary>
        /// Only HelpText is copied, because Domain and Identifier are fixed empty strings and hold
        /// no state.
        /// </summary>
        public IHelpSource Clone()
        {
            var clone = new DynamicHelpSource() { HelpText = HelpText };
            return clone;
        }
    }

    [ExportInstrumentFactory(UnlocalizedInstrumentName)]
    public sealed class InstrumentFactory : IInstrumentFactory
    {
        public const string UnlocalizedInstrumentName = "NationalInstruments.InstrumentFramework.Camera";
        /// <summary>
        /// The source-model registration also uses this value as the document type's priority, so
        /// both listings share one ordering weight.
        /// </summary>
        public const double RelativeImportance = 0.209;

        public double Weight { get; } = RelativeImportance;

        public string Name
        {
            get { return Resources.Strings.Camera; }
        }

        public string Description
        {
            get { return Resources.Strings.Camera; }
        }

        public string SignalType
        {
            get { return Resources.Strings.VideoInput; }
        }

        public ImageSource IconDropdown
        {
            // The dropdown and small icons both render the 16x16 nine-grid image, and every getter
            // calls NineGridToImage again on each access.
            get { return Resources.NineGridImages.camera_16x16.NineGridToImage(new System.Windows.Size(16, 16)); }
        }

        public ImageSource IconSmall
        {
            get { return Resources.NineGridImages.camera_16x16.NineGridToImage(new System.Windows.Size(16, 16)); }
        }

        public ImageSource IconMedium
        {
            get { return Resources.NineGridImages.camera_24x24.NineGridToImage(new System.Windows.Size(24, 24)); }
        }

        public ImageSource IconLarge
        {
            get { return Resources.NineGridImages.camera_255x100.NineGridToImage(new System.Windows.Size(255, 100)); }
        }

        /// <summary>
        /// The camera has input channels only. It offers no panel presentations, no channel
        /// expansion and no usage logging.
        /// </summary>
        public bool HasInputChannels
        {
            get { return true; }
        }

        public bool HasOutputChannels
        {
            get { return false; }
        }

        public IEnumerable<InstrumentPanelsPresentation> SupportedPanelsPresentations
        {
            get { return Enumerable.Empty<InstrumentPanelsPresentation>(); }
        }

        public bool SupportsChannelExpansion
        {
            get { return false; }
        }

        public bool EnableUsageLogger
        {
            get { return false; }
        }

        /// <summary>
        /// Each call returns a new Internal.Instrument, and the factory keeps no reference to it.
        /// </summary>
        public IInstrument CreateInstrument(InstrumentConstructorParameters parameters)
        {
            return new Internal.Instrument(parameters);
        }
    }
}
