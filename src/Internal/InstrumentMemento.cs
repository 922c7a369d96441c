using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using NationalInstruments.Core;
using NationalInstruments.InstrumentFramework.Converters;
using NationalInstruments.InstrumentFramework.Resources;
using NationalInstruments.SystemDesigner;
using System;
using System.Collections.Generic;
using System.Linq;
using InstrumentCameraResources = NationalInstruments.InstrumentFramework.Camera.Resources.Strings;
using InstrumentCameraImages = NationalInstruments.InstrumentFramework.Camera.Resources.Images;
using NationalInstruments.Composition;

namespace NationalInstruments.InstrumentFramework.Camera.Internal
{
    /// <summary>
    /// Memento for a camera instrument: holds the channel list and keeps the last JSON
    /// configuration seen for each camera source, so switching cameras restores that camera's
    /// settings.
    /// </summary>
    internal sealed class InstrumentMemento : BaseInstrumentMemento
    {
        // Unlocalized format used to create a name when a localized one is not available.
        private const string UnlocalizedChannelNameFormat = "Camera {0}";

        // Composite of device capabilities.
        private readonly BaseCompositeDeviceCapabilities<IDeviceCapabilities> compositeDeviceCapabilities;

        /// <summary>
        /// Keyed by camera source name; holds the last configuration string seen while that camera
        /// was selected. Filled and read only in CreateChannel.
        /// </summary>
        private readonly IDictionary<string, string> configurationForSource = new Dictionary<string, string>();
        /// <summary>
        /// Built once in the constructor and returned from FilterForDeviceEvents, so every
        /// discovery event is filtered the same way.
        /// </summary>
        private readonly DeviceDiscoveryNotificationFilter notificationFilter;
        private readonly IInstrumentNotificationCollection notificationCollection;
        private readonly IDeviceManager deviceManager;

        /// <summary>
        /// Initializes a new instance of the <see cref="InstrumentMemento" /> class.
        /// </summary>
        /// <param name="deviceManager">The device manager.</param>
        /// <param name="channelQueueManager">The channel queue manager.</param>
        /// <param name="driverAttributeFactory">The driver attribute creator factory.</param>
        /// <param name="nameValidator">The name validator.</param>
        /// <param name="notificationCollection">The notification collection.</param>
        /// <param name="logger">The logger for this instrument instance.</param>
        public InstrumentMemento(
            IDeviceManager deviceManager,
            IChannelQueueManager channelQueueManager,
            IDriverAttributeFactory driverAttributeFactory,
            INameValidator nameValidator,
            IInstrumentNotificationCollection notificationCollection,
            ICeipLogger logger)
            : base(InstrumentCameraResources.Camera, default(MonitorMode), channelQueueManager, new EmptyDisplaySettings(), driverAttributeFactory, nameValidator, logger)
        {
            this.deviceManager = deviceManager;
            // The capabilities composite is shared by every channel this memento creates, so it
            // must exist before any CreateChannel call.
            compositeDeviceCapabilities = new BaseCompositeDeviceCapabilities<IDeviceCapabilities>(deviceManager);
            this.notificationCollection = notificationCollection;
            // FirstTime stays true until the first channel is created, then CreateChannel clears
            // it.
            FirstTime = true;
            // Every device discovery event passes the filter, and
            // GetUpdateBehaviorForDeviceDiscoveryEvent decides the update behavior from the
            // selected camera.
            notificationFilter = new DeviceDiscoveryNotificationFilter(AlwaysTrue, GetUpdateBehaviorForDeviceDiscoveryEvent);
        }

        #region IBrowseableInstrumentMemento Properties

        /// <inheritdoc />
        public override bool CanAddChannel => true;

        /// <inheritdoc />
        public override bool CanRemoveChannel => true;

        /// <inheritdoc />
        public override bool CanEnableDisableChannel => false;

        /// <inheritdoc />
        public override string ChannelType => InstrumentCameraResources.Camera;

        /// <inheritdoc />
        public override int PreferredNumberOfChannels => 1;

        #endregion IBrowseableInstrumentMemento Properties

        #region IBrowseableInstrumentMemento Methods

        /// <inheritdoc />
        public IEnumerable<IDataInformation> DataNamesAndTypes { get; } = Enumerable.Empty<IDataInformation>();

        #endregion IBrowseableInstrumentMemento Methods

        #region Instrument Memento Methods

        /// <summary>
        /// Use the update behavior for device discovery events.
        /// </summary>
        /// <param name="devicesInvolvedInDiscoveryEvent">
        /// The set of hardware devices involved with the device discovery event.
        /// </param>
        /// <returns>The update behavior for the device discovery event.</returns>
        private UpdateBehavior GetUpdateBehaviorForDeviceDiscoveryEvent(IEnumerable<string> devicesInvolvedInDiscoveryEvent)
        {
            // If this instrument memento doesn't care about about which source it has or
            // the source it uses is still available then we only need to let the hardware know which channels are
            // currently active.
            if (SelectedCameraName == null
                || deviceManager.Sources.Contains(SelectedCameraName))
            {
                // A null SelectedCameraName means no camera has been chosen yet, so any discovery
                // event still pushes the requested channels and synchronized attributes.
                return UpdateBehavior.UpdateRequestedChannelsAndSynchronizedAttributes;
            }

            // In this case, instrument channels are being updated with a name that
            // doesn't have a corresponding device.
            return UpdateBehavior.DoNothing;
        }

        /// <summary>
        /// A delegate for unconditionally instrument update notifications.
        /// </summary>
        /// <param name="deviceNames">The device names.</param>
        /// <returns>Always true</returns>
        private bool AlwaysTrue(IEnumerable<string> deviceNames)
        {
            // Ignores the device names, so the filter lets every discovery event through.
            return true;
        }

        /// <summary>
        /// Called when channels are added.
        /// </summary>
        /// <param name="channelList">The channel list.</param>
        /// <param name="deviceListInformation">The <see cref="DeviceListInformation"/> containing the device information and options the user has selected.</param>
        /// <remarks>This could be overridden to allow the view to readjust its size.</remarks>
        public override void OnChannelsAdded(IEnumerable<IChannel> channelList, DeviceListInformation deviceListInformation)
        {
        }

        /// <summary>
        /// Called when channels are removed.
        /// </summary>
        /// <param name="channelList">The channel list.</param>
        /// <param name="deviceListInformation">The <see cref="DeviceListInformation"/> containing the device information and options the user has selected.</param>
        /// <remarks>This could be overridden to allow the view to readjust its size.</remarks>
        public override void OnChannelsRemoved(IEnumerable<IChannel> channelList, DeviceListInformation deviceListInformation)
        {
        }

        /// <inheritdoc/>
        protected override IEnumerable<IViewModelAttribute> CreateMementoConfigurationPaneViewModelAttributesForDocument(IInstrument instrument)
        {
            return Enumerable.Empty<IViewModelAttribute>();
        }

        /// <summary>
        /// Exchanges configurations between memento and json object.
        /// </summary>
        /// <param name="lexicon">The lexicon for converting the instrument memento to/from a json configuration.</param>
        /// <param name="container">The json container.</param>
        /// <param name="export">If true this is an export, otherwise it is an import.</param>
        protected override void ExchangeMementoConfiguration(IConfigurationLexicon lexicon, JContainer container, bool export)
        {
            // Exports or imports the channel list only; CollectSynchronizedAttributes returns
            // nothing, so there are no memento-level attributes to exchange.
            lexicon.ExchangeConfiguration(container, lexicon.Channels, Channels.Cast<Channel>().ToList(), export, ChannelQueueManager);
        }

        /// <summary>
        /// Collects the synchronized attributes across all the channels in this instrument.
        /// </summary>
        protected override IEnumerable<IAttribute> CollectSynchronizedAttributes()
        {
            return Enumerable.Empty<IAttribute>();
        }

        /// <summary>
        /// Creates an appropriately customized channel for this instrument.
        /// </summary>
        /// <param name="name">The formatted name of the channel.</param>
        /// <param name="alias">The optional alias (also known as 'label') for the channel.</param>
        /// <param name="channelIndex">the index into the channel collection where the channel is expected to be placed.</param>
        /// <param name="channelCollection">the channel collection that the channel will belong to.</param>
        /// <param name="specification">The channel specification that created the channel.</param>
        /// <returns>An appropriately customized <see cref="Channel"/> object.</returns>
        protected override IChannel CreateChannel(string name, string alias, int channelIndex, IChannelCollection channelCollection, IChannelSpecification specification)
        {
            // Saves the outgoing camera's configuration before the new channel replaces it. An
            // empty JSON configuration is never stored, so it cannot overwrite a saved one.
            if (!string.Equals(Configuration.CurrentValue, BaseLexicon.EmptyJsonString))
            {
                // If there are any current set of camera channels that we are connected to, try to get the camera name.
                string currentCamera = Channels.Any() ? SelectedChannel.Source.CurrentValue : specification.Source;

                // A repeated source overwrites its entry, so only the latest configuration per
                // camera is kept.
                if (configurationForSource.ContainsKey(currentCamera))
                {
                    configurationForSource[currentCamera] = Configuration.CurrentValue;
                }
                else
                {
                    configurationForSource.Add(currentCamera, Configuration.CurrentValue);
                }
            }

            // A camera with no saved entry gets string.Empty, so its settings start fresh instead
            // of taking the previous camera's.
            Configuration.CurrentValue = configurationForSource.ContainsKey(specification.Source) ? configurationForSource[specification.Source] : string.Empty;

            var channel =
                new Channel(
                    new HardwareChannelConstructorParameters<IDeviceCapabilities>(
                        name,
                        alias,
                        specification.Source,
                        channelIndex,
                        channelCollection,
                        NameValidator,
                        specification.ProductIdentifier,
                        specification.DeviceConnectionMode,
                        specification.DevicePresence,
                        compositeDeviceCapabilities,
                        Logger),
                    notificationCollection,
                    this);

            // Runs only after the channel is built, so SelectedCameraName matches the new
            // channel's source for later discovery-event checks.
            FirstTime = false;
            SelectedCameraName = channel.Source.CurrentValue;
            return channel;
        }

        #endregion Instrument Memento Methods

        #region AttributeUpdateStrategy methods

        /// <summary>
        /// Updates the other attribute states to account for configuration changes.
        /// </summary>
        /// <param name="initialize">If this is an initialization state change, 'true', otherwise 'false'.</param>
        protected override void UpdateAttributeAccessInternal(bool initialize)
        {
        }

        #endregion AttributeUpdateStrategy methods

        /// <summary>The unique string identifying this instrument type.</summary>
        public const string BaseInstrumentName = "Camera";

        #region Convenience Properties

        /// <inheritdoc />
        protected override string ChannelNameFormat => UnlocalizedChannelNameFormat;

        /// <inheritdoc />
        protected override string ChannelAliasFormat => InstrumentCameraResources.CameraNameFormat;

        /// <summary>
        /// Gets the selected channel dependent on the selected channel index.
        /// </summary>
        public Channel SelectedChannel => (Channel)Channels.First();

        /// <summary>
        /// Gets or sets the name of the selected camera.
        /// </summary>
        public string SelectedCameraName { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the camera list should be reloaded or refreshed.
        /// </summary>
        public bool ForceCameraRefresh { get; set; }

        /// <summary>
        /// Used to initialize the source attribute.
        /// </summary>
        public bool FirstTime { get; set; }

        /// <summary>
        /// Gets or sets the display name of the selected camera.
        /// </summary>
        public string SelectedCameraDisplayName { get; set; }


        /// <summary>
        /// Gets the collection of objects that this memento will use to find hardware.
        /// </summary>
        /// <remarks>
        /// These objects, consumers of hardware information, are informed of changes to the state of
        /// hardware and can pass a filter so that they only receive information about hardware they care about.
        /// </remarks>
        protected override IEnumerable<IDeviceDiscoveryObserver> DeviceDiscoveryObservers => HardwareChannels;

        /// <summary>
        /// Gets the <see cref="IDeviceDiscoveryNotificationFilter"/> used by the instrument for efficient
        /// notification of interesting device discovery events.
        /// </summary>
        protected override IDeviceDiscoveryNotificationFilter FilterForDeviceEvents => notificationFilter;
        #endregion Convenience Properties
    }
}
