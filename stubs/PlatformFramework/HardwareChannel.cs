// Stand-in for the host framework's hardware channel: its device capabilities, supported sources
// and source attribute, whose entries come from the channel's GetEnumValueForSource.
using System;
using System.Collections.Generic;
using System.Linq;
using NationalInstruments.Core;
using NationalInstruments.InstrumentFramework.Configuration;
using Newtonsoft.Json.Linq;

namespace NationalInstruments.InstrumentFramework.Configuration
{
    /// <summary>Told when the source of a channel was switched while searching for one.</summary>
    public delegate void SourceSearchNotificationHandler(string oldSource, string newSource);
}

namespace NationalInstruments.InstrumentFramework
{
    /// <summary>A channel's view model in a selectable list.</summary>
    public interface ISelectableItemViewModel
    {
    }

    /// <summary>A channel's view model in the host's channel table.</summary>
    public interface ITableRowViewModel
    {
    }

    /// <summary>What the changes of a hardware update are.</summary>
    public interface IUpdateInformation
    {
        /// <summary>Gets the update behavior.</summary>
        UpdateBehavior UpdateBehavior { get; }

        /// <summary>Gets the changed driver attributes.</summary>
        IEnumerable<IAttribute> ChangedDriverAttributes { get; }
    }

    /// <summary>Plain update information.</summary>
    public class UpdateInformation : IUpdateInformation
    {
        /// <summary>Initializes a new instance of the <see cref="UpdateInformation"/> class.</summary>
        public UpdateInformation(UpdateBehavior updateBehavior, IEnumerable<IAttribute> changedDriverAttributes)
        {
            UpdateBehavior = updateBehavior;
            ChangedDriverAttributes = changedDriverAttributes;
        }

        /// <inheritdoc />
        public UpdateBehavior UpdateBehavior { get; }

        /// <inheritdoc />
        public IEnumerable<IAttribute> ChangedDriverAttributes { get; }
    }

    /// <summary>What a hardware channel is constructed with.</summary>
    public class HardwareChannelConstructorParameters<TDeviceCapabilities>
        where TDeviceCapabilities : IDeviceCapabilities
    {
        /// <summary>Initializes a new instance of the <see cref="HardwareChannelConstructorParameters{TDeviceCapabilities}"/> class.</summary>
        public HardwareChannelConstructorParameters(
            string name,
            string alias,
            string source,
            int channelIndex,
            IChannelCollection channelCollection,
            INameValidator nameValidator,
            int productIdentifier,
            DeviceConnectionMode deviceConnectionMode,
            DevicePresence devicePresence,
            BaseCompositeDeviceCapabilities<TDeviceCapabilities> deviceCapabilities,
            ICeipLogger logger)
        {
            Name = name;
            Alias = alias;
            Source = source;
            ChannelCollection = channelCollection;
            DeviceCapabilities = deviceCapabilities;
        }

        /// <summary>Gets the name.</summary>
        public string Name { get; }

        /// <summary>Gets the alias.</summary>
        public string Alias { get; }

        /// <summary>Gets the source.</summary>
        public string Source { get; }

        /// <summary>Gets the collection the channel belongs to.</summary>
        public IChannelCollection ChannelCollection { get; }

        /// <summary>Gets the capabilities of the devices.</summary>
        public BaseCompositeDeviceCapabilities<TDeviceCapabilities> DeviceCapabilities { get; }
    }

    /// <summary>The base of hardware channels.</summary>
    public abstract class HardwareChannel<TDriverOperations, TDeviceCapabilities> : IHardwareChannel
        where TDriverOperations : IDriverOperations
        where TDeviceCapabilities : IDeviceCapabilities
    {
        /// <summary>Initializes a new instance of the channel.</summary>
        protected HardwareChannel(HardwareChannelConstructorParameters<TDeviceCapabilities> parameters)
        {
            Name = parameters.Name;
            Alias = parameters.Alias;
            DeviceCapabilities = parameters.DeviceCapabilities;
            SupportedSources = new Attribute<string[]>(AttributeAccessBehavior.AlwaysReadOnly, UpdateBehavior.DoNothing, new HelpSource(), new string[0]);
        }

        /// <summary>Initializes a new instance of the channel as a copy.</summary>
        protected HardwareChannel(HardwareChannel<TDriverOperations, TDeviceCapabilities> clone, IChannelCollection channelCollection)
        {
            Name = clone.Name;
            Alias = clone.Alias;
            DeviceCapabilities = clone.DeviceCapabilities;
            SupportedSources = new Attribute<string[]>(AttributeAccessBehavior.AlwaysReadOnly, UpdateBehavior.DoNothing, new HelpSource(), clone.SupportedSources.CurrentValue);
        }

        /// <inheritdoc />
        public string Name { get; }

        /// <inheritdoc />
        public string Alias { get; }

        /// <summary>Gets the capabilities of the devices.</summary>
        public BaseCompositeDeviceCapabilities<TDeviceCapabilities> DeviceCapabilities { get; }

        /// <summary>Gets the sources the devices offer.</summary>
        public IAttribute<string[]> SupportedSources { get; }

        /// <inheritdoc />
        public abstract IEnumAttribute<string> Source { get; protected set; }

        /// <summary>Gets the active function.</summary>
        public abstract IEnumAttribute<string> ActiveFunction { get; protected set; }

        /// <inheritdoc />
        public IEnumerable<IAttribute> SynchronizedAttributes => CollectSynchronizedHardwareChannelAttributes().Concat(new IAttribute[] { Source });

        /// <summary>Gets which sources an automatic switch considers.</summary>
        protected abstract Predicate<string> ShouldConsiderSource { get; }

        /// <summary>Gets a value indicating whether renames are prevented when product identifiers differ.</summary>
        protected abstract bool PreventRenamesWhenPidsAreDifferent { get; }

        /// <summary>Gets a value indicating whether a forced rename updates the source drop-down.</summary>
        protected abstract bool UpdateSourceDropDownOnForceRename { get; }

        /// <summary>Gets a value indicating whether an unsupported source is switched automatically.</summary>
        protected abstract bool AllowAutomaticSourceSwitchWhenSourceUnsupported { get; }

        /// <inheritdoc />
        public abstract void Initialize(IDriverOperations driverOperations);

        /// <summary>Creates the view-model attributes of the configuration pane.</summary>
        public abstract IEnumerable<IViewModelAttribute> CreateConfigurationPaneViewModelAttributes(IInstrument instrument);

        /// <summary>Creates the view model of a selectable item.</summary>
        public abstract ISelectableItemViewModel CreateSelectableItemViewModel(IInstrument instrument);

        /// <summary>Creates the view model of the host's channel table row.</summary>
        public abstract ITableRowViewModel CreateTableRowViewModel(IInstrument instrument);

        /// <summary>Returns the attributes that change the layout.</summary>
        public abstract IEnumerable<IAttribute> GetChannelAttributesCausingLayoutChange();

        /// <summary>Returns the attribute the table groups by.</summary>
        public abstract IAttribute GetGroupByAttributeForTable();

        /// <summary>Returns a copy in the collection.</summary>
        public abstract IChannel Duplicate(IChannelCollection channelCollection);

        /// <summary>Returns the display information of a source.</summary>
        public abstract EnumValueInformation GetEnumValueForSource(string source, bool sourceAllowed, int group);

        /// <summary>Configures the channel.</summary>
        public void Configure(TDriverOperations driverOperations, IUpdateInformation updateInformation)
        {
            ConfigureChannel(driverOperations, null, updateInformation);
        }

        /// <inheritdoc />
        public void ExchangeConfiguration(IConfigurationLexicon lexicon, JContainer container, bool export)
        {
            ExchangeHardwareChannelConfiguration(lexicon, container, export);
        }

        /// <summary>Refreshes the supported sources and the source entries, then tells the channel.</summary>
        void IDeviceDiscoveryObserver.OnDevicesChanged()
        {
            SupportedSources.CurrentValue = GetSupportedSources().Distinct().ToArray();
            Source.UpdateSupportedEnumValueInformationPairsAndValue(SourceEntries(Source.CurrentValue), Source.CurrentValue);
            OnDiscoveredChannelsChanged();
        }

        /// <summary>Creates the source attribute; each entry's information comes from GetEnumValueForSource.</summary>
        protected IEnumAttribute<string> CreateSourceAttribute(string source, UpdateBehavior updateBehavior)
        {
            var attribute = new EnumAttribute<string>(AttributeAccessBehavior.AlwaysReadWrite, updateBehavior, new HelpSource(), source, s => GetEnumValueForSource(s, SupportedSources.CurrentValue.Contains(s), 0));
            attribute.UpdateSupportedEnumValueInformationPairsAndValue(SourceEntries(source), source);
            attribute.ClearDirty();
            return attribute;
        }

        /// <summary>
        /// Recomputes the source entries; an unsupported source is switched to a considered one
        /// when the switch is allowed.
        /// </summary>
        protected void UpdateSourceAttribute(bool allowAutomaticSwitch, SourceSearchNotificationHandler handler)
        {
            var source = Source.CurrentValue;
            if (allowAutomaticSwitch && !SupportedSources.CurrentValue.Contains(source))
            {
                source = SupportedSources.CurrentValue.FirstOrDefault(s => ShouldConsiderSource(s)) ?? source;
                handler?.Invoke(Source.CurrentValue, source);
            }

            Source.UpdateSupportedEnumValueInformationPairsAndValue(SourceEntries(source), source);
        }

        /// <summary>Collects the attributes kept in step with the hardware.</summary>
        protected internal abstract IEnumerable<IAttribute> CollectSynchronizedHardwareChannelAttributes();

        /// <summary>Returns the sources the devices offer.</summary>
        protected internal abstract IEnumerable<string> GetSupportedSources();

        /// <summary>Called after devices arrived or were removed.</summary>
        protected internal abstract void OnDiscoveredChannelsChanged();

        /// <summary>Configures the channel's changed attributes.</summary>
        protected internal abstract void ConfigureChannel(TDriverOperations driverOperations, SourceSearchNotificationHandler handler, IUpdateInformation updateInformation);

        /// <summary>Exchanges the channel's own configuration with JSON.</summary>
        protected internal abstract void ExchangeHardwareChannelConfiguration(IConfigurationLexicon lexicon, JContainer container, bool export);

        private IEnumerable<KeyValuePair<string, EnumValueInformation>> SourceEntries(string source)
        {
            return SupportedSources.CurrentValue.Concat(new[] { source }).Distinct().Select(s => new KeyValuePair<string, EnumValueInformation>(s, null)).ToList();
        }
    }
}
