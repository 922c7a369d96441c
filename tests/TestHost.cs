/*
 * Wires the camera plug-in to simulated cameras and a device manager as the host program does, and
 * gives the tests helpers to reach channels, attributes and drivers. Each host owns one
 * CameraDriverFactory over the named cameras, and CreateInstrument hands its parameters to a new
 * InstrumentFactory. Select and Set make changes through view model attributes, so the instrument
 * reacts as it would to a user.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using NationalInstruments.Controls;
using NationalInstruments.Controls.Tables.Model;
using NationalInstruments.InstrumentFramework;
using NationalInstruments.InstrumentFramework.Camera;
using NationalInstruments.InstrumentFramework.Camera.Internal;
using NationalInstruments.InstrumentFramework.Document.Design;
using NationalInstruments.InstrumentFramework.Internal;
using NationalInstruments.InstrumentFramework.Resources;
using SimulatedCamera;

namespace Camera.Tests
{
    /// <summary>Joins the plug-in with the host stand-ins as the host program does.</summary>
    internal sealed class TestHost
    {
        public TestHost(params string[] cameras)
        {
            // A random folder under the temp path gives each host its own data folder, so one test
            // cannot read configurations stored by another.
            DataFolder = Path.Combine(Path.GetTempPath(), "camera-tests-" + Path.GetRandomFileName());
            // A camera named X becomes a simulated device with the model name "Model X" and the
            // name X.
            Factory = new CameraDriverFactory(cameras.Select(name => new SimulatedCameraDevice("Model " + name, name)), DataFolder);
            DeviceManager.AddDevices(Factory.Cameras.Select(camera => camera.DeviceInformation));
            Parameters = new InstrumentConstructorParameters(DeviceManager, Factory, Notifications, null);
        }

        public string DataFolder { get; }

        public CameraDriverFactory Factory { get; }

        public DeviceManager DeviceManager { get; } = new DeviceManager();

        public InstrumentNotificationCollection Notifications { get; } = new InstrumentNotificationCollection();

        public InstrumentConstructorParameters Parameters { get; }

        /// <summary>
        /// The most recently created driver. Read it only after an instrument exists, since Last
        /// throws when the factory holds no drivers.
        /// </summary>
        public CameraDriverOperations Driver => Factory.Drivers.Last();

        /// <summary>
        /// Throws if the channel has no attribute with this tag, for example after a failed
        /// connection has left the channel with no attributes.
        /// </summary>
        public static IDriverAttribute Attribute(Channel channel, string tag) => channel.AllCameraAttributes.First(attribute => attribute.Tag == tag);

        /// <summary>Sets an attribute as a view does.</summary>
        public static void Set(Instrument instrument, IDriverAttribute attribute, object value) =>
            ((IViewModelAttributeFactory)attribute).CreateViewModelAttribute(instrument, null).CurrentValueAsObject = value;

        /// <summary>Selects a camera: the first through the channel queue, later ones through the camera selector.</summary>
        public static Channel Select(Instrument instrument, string source)
        {
            var memento = instrument.Memento;
            if (!memento.Channels.Any())
            {
                // With no channel yet there is no camera selector to use, so the first camera is
                // added directly as a channel.
                instrument.ChannelQueueManager.AddChannel(source);
                return memento.SelectedChannel;
            }

            var channel = memento.SelectedChannel;
            var strategy = new EnumViewModelAttributeStrategyForEnumAttributeWithChannelRemoveCreate<string>(instrument, channel.Source);
            var selector = channel.Source.CreateEnumViewModelAttribute(instrument, null, "Selected camera", EnumControlType.Combo, strategy);
            // Pairs are keyed by camera name, and the selector takes the pair's display string.
            // First throws if that camera is not offered.
            selector.CurrentValueAsString = channel.Source.SupportedEnumValueInformationPairs.First(pair => pair.Key == source).Value.ValueAsString;
            // The selected channel is read again after the change, since the selection may leave a
            // different Channel object in place.
            return memento.SelectedChannel;
        }

        public Instrument CreateInstrument() => (Instrument)new InstrumentFactory().CreateInstrument(Parameters);

        public SimulatedCameraDevice Camera(string name) => Factory.Cameras.First(camera => camera.Name == name);
    }

    /// <summary>A view model that records the attributes each update reports.</summary>
    internal sealed class RecordingViewModel : BaseInstrumentViewModel
    {
        public RecordingViewModel(IInstrument instrument)
            : base(instrument, null)
        {
        }

        public List<IReadOnlyCollection<IAttribute>> Changes { get; } = new List<IReadOnlyCollection<IAttribute>>();

        public override IEnumerable<IData> CaptureData => null;

        public override bool CanCapture => false;

        public override bool SupportsCapture => false;

        public override IInstrumentView CreateVisualizationView() => null;

        public override void OnChangeAttributes(IInstrument instrument, IReadOnlyCollection<IAttribute> attributes)
        {
            base.OnChangeAttributes(instrument, attributes);
            // Each collection is recorded after the base handler has run, in call order.
            Changes.Add(attributes);
        }

        protected override IModelAttributeActionList CreateModelAttributeActionList() => AttributeActionListFactory.CreateModelAttributeActionList(NotifyPropertyChanged);

        /// <summary>
        /// No attribute change in this view model forces a layout change.
        /// </summary>
        protected override IEnumerable<IAttribute> GetAttributesCausingLayoutChange() => Enumerable.Empty<IAttribute>();
    }
}
