// Stand-in for the host framework's instrument memento: the channel list, the configuration
// string, device discovery observers and the exchange of the configuration with JSON.
using System.Collections.Generic;
using System.Linq;
using NationalInstruments.Core;
using NationalInstruments.InstrumentFramework.Converters;
using NationalInstruments.InstrumentFramework.Resources;
using NationalInstruments.SystemDesigner;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace NationalInstruments.SystemDesigner
{
    /// <summary>How an instrument monitors.</summary>
    public enum MonitorMode
    {
    }
}

namespace NationalInstruments.InstrumentFramework.Resources
{
    /// <summary>Actions run when model attributes change.</summary>
    public interface IModelAttributeActionList
    {
        /// <summary>Runs the actions whose attributes changed.</summary>
        void OnChangeAttributes(IEnumerable<IAttribute> attributes);
    }

    /// <summary>Display settings.</summary>
    public interface IDisplaySettings
    {
    }

    /// <summary>Display settings with nothing set.</summary>
    public class EmptyDisplaySettings : IDisplaySettings
    {
    }
}

namespace NationalInstruments.InstrumentFramework
{
    /// <summary>What a channel is created from.</summary>
    public interface IChannelSpecification
    {
        /// <summary>Gets the source.</summary>
        string Source { get; }

        /// <summary>Gets the product identifier.</summary>
        int ProductIdentifier { get; }

        /// <summary>Gets the connection mode.</summary>
        DeviceConnectionMode DeviceConnectionMode { get; }

        /// <summary>Gets whether the device is there.</summary>
        DevicePresence DevicePresence { get; }
    }

    /// <summary>A channel specification taken from a device.</summary>
    public class ChannelSpecification : IChannelSpecification
    {
        /// <summary>Initializes a new instance of the <see cref="ChannelSpecification"/> class.</summary>
        public ChannelSpecification(string source, int productIdentifier, DeviceConnectionMode deviceConnectionMode, DevicePresence devicePresence)
        {
            Source = source;
            ProductIdentifier = productIdentifier;
            DeviceConnectionMode = deviceConnectionMode;
            DevicePresence = devicePresence;
        }

        /// <inheritdoc />
        public string Source { get; }

        /// <inheritdoc />
        public int ProductIdentifier { get; }

        /// <inheritdoc />
        public DeviceConnectionMode DeviceConnectionMode { get; }

        /// <inheritdoc />
        public DevicePresence DevicePresence { get; }
    }

    /// <summary>Devices chosen when channels were added or removed.</summary>
    public class DeviceListInformation
    {
    }

    /// <summary>Data a memento can give.</summary>
    public interface IDataInformation
    {
    }

    /// <summary>A channel.</summary>
    public interface IChannel
    {
        /// <summary>Gets the name.</summary>
        string Name { get; }

        /// <summary>Gets the alias.</summary>
        string Alias { get; }

        /// <summary>Gets the source attribute.</summary>
        IEnumAttribute<string> Source { get; }

        /// <summary>Initializes the channel with the driver.</summary>
        void Initialize(IDriverOperations driverOperations);
    }

    /// <summary>A channel on hardware.</summary>
    public interface IHardwareChannel : IChannel, IDeviceDiscoveryObserver
    {
        /// <summary>Gets the attributes kept in step with the hardware.</summary>
        IEnumerable<IAttribute> SynchronizedAttributes { get; }

        /// <summary>Exchanges the channel's own configuration with JSON.</summary>
        void ExchangeConfiguration(IConfigurationLexicon lexicon, JContainer container, bool export);
    }

    /// <summary>A collection of channels.</summary>
    public interface IChannelCollection
    {
    }

    /// <summary>Hears of channels added and removed.</summary>
    public interface IChannelCollectionObserver
    {
        /// <summary>Called after channels were added.</summary>
        void OnAddChannels(IChannelCollection channelCollection, IEnumerable<IChannel> channels);

        /// <summary>Called after channels were removed.</summary>
        void OnRemoveChannels(IChannelCollection channelCollection, IEnumerable<IChannel> channels);

        /// <summary>Called with the channels after a change.</summary>
        void UpdateChannels(IChannelCollection channelCollection, IEnumerable<IChannel> channels);
    }

    /// <summary>
    /// The base of instrument mementos: it holds the channels, made by the memento's CreateChannel,
    /// and the configuration string, which holds the configuration as last exchanged.
    /// </summary>
    public abstract class BaseInstrumentMemento : IChannelCollection
    {
        private readonly List<IChannel> channels = new List<IChannel>();

        /// <summary>Initializes a new instance of the <see cref="BaseInstrumentMemento"/> class.</summary>
        protected BaseInstrumentMemento(string name, MonitorMode monitorMode, IChannelQueueManager channelQueueManager, IDisplaySettings displaySettings, IDriverAttributeFactory driverAttributeFactory, INameValidator nameValidator, ICeipLogger logger)
        {
            ChannelQueueManager = channelQueueManager;
            NameValidator = nameValidator;
            Logger = logger;
            Configuration = AttributeFactory.CreateStringAttribute(AttributeAccessBehavior.AlwaysReadWrite, UpdateBehavior.DoNothing, new HelpSource(), BaseLexicon.EmptyJsonString);
        }

        /// <summary>Gets the channels.</summary>
        public IEnumerable<IChannel> Channels => channels;

        /// <summary>Gets the hardware channels.</summary>
        public IEnumerable<IHardwareChannel> HardwareChannels => channels.OfType<IHardwareChannel>();

        /// <summary>Gets the configuration as last exchanged, as JSON.</summary>
        public IStringAttribute Configuration { get; }

        /// <summary>Gets the filter for device discovery events.</summary>
        public IDeviceDiscoveryNotificationFilter NotificationFilter => FilterForDeviceEvents;

        /// <summary>Gets a value indicating whether channels can be added.</summary>
        public abstract bool CanAddChannel { get; }

        /// <summary>Gets a value indicating whether channels can be removed.</summary>
        public abstract bool CanRemoveChannel { get; }

        /// <summary>Gets a value indicating whether channels can be enabled and disabled.</summary>
        public abstract bool CanEnableDisableChannel { get; }

        /// <summary>Gets the channel type.</summary>
        public abstract string ChannelType { get; }

        /// <summary>Gets the preferred number of channels.</summary>
        public abstract int PreferredNumberOfChannels { get; }

        /// <summary>Gets the attributes of the memento and its channels kept in step with the hardware.</summary>
        internal IEnumerable<IAttribute> SynchronizedAttributes => CollectSynchronizedAttributes().Concat(HardwareChannels.SelectMany(channel => channel.SynchronizedAttributes));

        /// <summary>Gets the channel queue manager.</summary>
        protected IChannelQueueManager ChannelQueueManager { get; }

        /// <summary>Gets the name validator.</summary>
        protected INameValidator NameValidator { get; }

        /// <summary>Gets the logger.</summary>
        protected ICeipLogger Logger { get; }

        /// <summary>Gets the format of channel names.</summary>
        protected internal abstract string ChannelNameFormat { get; }

        /// <summary>Gets the format of channel aliases.</summary>
        protected internal abstract string ChannelAliasFormat { get; }

        /// <summary>Gets the observers of device discovery.</summary>
        protected internal abstract IEnumerable<IDeviceDiscoveryObserver> DeviceDiscoveryObservers { get; }

        /// <summary>Gets the filter for device discovery events.</summary>
        protected internal abstract IDeviceDiscoveryNotificationFilter FilterForDeviceEvents { get; }

        /// <summary>Called after channels were added.</summary>
        public abstract void OnChannelsAdded(IEnumerable<IChannel> channelList, DeviceListInformation deviceListInformation);

        /// <summary>Called after channels were removed.</summary>
        public abstract void OnChannelsRemoved(IEnumerable<IChannel> channelList, DeviceListInformation deviceListInformation);

        /// <summary>
        /// Exchanges the configuration with the container; the configuration string then holds it.
        /// </summary>
        public void ExchangeConfiguration(IConfigurationLexicon lexicon, JContainer container, bool export)
        {
            if (!export)
            {
                Configuration.CurrentValue = container.ToString(Formatting.None);
            }

            ExchangeMementoConfiguration(lexicon, container, export);
            Configuration.CurrentValue = container.ToString(Formatting.None);
        }

        /// <summary>Restores each attribute's access, then lets the memento mark its own.</summary>
        public void UpdateAttributeAccess(bool initialize)
        {
            SynchronizedAttributes.ToList().ForEach(attribute => attribute.UpdateReadWriteAccess());
            UpdateAttributeAccessInternal(initialize);
        }

        /// <summary>Creates a channel through CreateChannel and adds it, or puts it in the place of the replaced one.</summary>
        internal IChannel AddChannel(IChannelSpecification specification, IChannel replaced)
        {
            var index = replaced == null ? channels.Count : channels.IndexOf(replaced);
            var name = string.Format(ChannelNameFormat, index);
            var channel = CreateChannel(name, string.Format(ChannelAliasFormat, specification.Source, name), index, this, specification);
            if (replaced == null)
            {
                channels.Add(channel);
            }
            else
            {
                channels[index] = channel;
            }

            return channel;
        }

        /// <summary>Removes a channel.</summary>
        internal void RemoveChannel(IChannel channel) => channels.Remove(channel);

        /// <summary>Creates the view-model attributes of the configuration pane.</summary>
        protected abstract IEnumerable<IViewModelAttribute> CreateMementoConfigurationPaneViewModelAttributesForDocument(IInstrument instrument);

        /// <summary>Exchanges the memento's configuration with the container.</summary>
        protected internal abstract void ExchangeMementoConfiguration(IConfigurationLexicon lexicon, JContainer container, bool export);

        /// <summary>Collects the memento's own synchronized attributes.</summary>
        protected internal abstract IEnumerable<IAttribute> CollectSynchronizedAttributes();

        /// <summary>Creates a channel.</summary>
        protected internal abstract IChannel CreateChannel(string name, string alias, int channelIndex, IChannelCollection channelCollection, IChannelSpecification specification);

        /// <summary>Marks the memento's own attribute access.</summary>
        protected internal abstract void UpdateAttributeAccessInternal(bool initialize);
    }
}
