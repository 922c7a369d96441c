/*
 * Models the single camera channel. It opens a driver session for the selected source and asks the
 * driver for the camera's attribute list. That list, kept in AllCameraAttributes, is then used to
 * query, configure, enable and build table rows. The "  !FirstSource" source means no camera:
 * selecting it closes the session and empties the list. OnDiscoveredChannelsChanged decides
 * whether the attribute tree must be rebuilt and copies that flag into the shared
 * InstrumentMemento. The copy constructor duplicates Source, ImagePtr and every camera attribute,
 * but it shares the memento and the notification collection with the original.
 */
using Newtonsoft.Json.Linq;
using NationalInstruments.InstrumentFramework.Configuration;
using System;
using System.Collections.Generic;
using System.Linq;

namespace NationalInstruments.InstrumentFramework.Camera.Internal
{
    internal sealed class Channel : HardwareChannel<IDriverOperations, IDeviceCapabilities>
    {
        private readonly IInstrumentNotificationCollection notificationCollection;
        private readonly InstrumentMemento memento;

        public Channel(
        HardwareChannelConstructorParameters<IDeviceCapabilities> parameters,
        IInstrumentNotificationCollection notificationCollection,
        InstrumentMemento memento)
        : base(parameters)
        {
            // ImagePtr accepts the full long range, defaults to 0, updates immediately, has no
            // units and is read-write in every mode.
            ImagePtr = AttributeFactory.CreateIntegerAttribute(
                AttributeAccessBehavior.AlwaysReadWrite,
                UpdateBehavior.Immediate,
                new HelpSource(),
                UnitsFactory.CreateIntegerUnits(Units.None),
                long.MinValue,
                long.MaxValue,
                0);

            // Starts empty; Initialize fills the list once a session opens.
            AllCameraAttributes = Enumerable.Empty<IDriverAttribute>();
            // Routing the names through a HashSet drops duplicate source names before they are
            // stored as an array.
            SupportedSources.CurrentValue = new HashSet<string>(GetSupportedSources()).ToArray();
            // The channel collection must be a BaseInstrumentMemento or this cast throws. Its
            // configuration string is captured once here and passed to OpenSession on every
            // Initialize.
            Configuration = ((BaseInstrumentMemento)parameters.ChannelCollection).Configuration.CurrentValue;

            // Any earlier connection-failure notice is removed before this channel starts, so
            // Initialize can add a fresh one.
            notificationCollection.Remove(NotificationIdentifier.ConnectionFailed);
            this.notificationCollection = notificationCollection;
            this.memento = memento;

            // A new channel has no attributes yet, so the tree is marked for rebuilding.
            UpdateAttributeTree = true;
            Source = CreateSourceAttribute(parameters.Source, UpdateBehavior.SingleConfigOnly);
        }

        // Copy Constructor
        public Channel(Channel clone, IChannelCollection channelCollection)
            : base(clone, channelCollection)
        {
            Source = clone.Source.Duplicate();
            ImagePtr = clone.ImagePtr.Duplicate();
            Configuration = clone.Configuration;
            UpdateAttributeTree = clone.UpdateAttributeTree;
            notificationCollection = clone.notificationCollection;
            memento = clone.memento;
            AllCameraAttributes = new List<IDriverAttribute>(clone.AllCameraAttributes.Select(attribute => attribute.Duplicate()));
        }

        public IEnumerable<IDriverAttribute> AllCameraAttributes { get; private set; }

        public IIntegerAttribute ImagePtr { get; set; }
        
        public override IEnumAttribute<string> Source { get; protected set; }

        public override IEnumAttribute<string> ActiveFunction { get; protected set; }

        public bool UpdateAttributeTree { get; set; }

        protected override Predicate<string> ShouldConsiderSource
        {
            get
            {
                // Only the currently selected source counts. While Source is still null, the
                // predicate rejects every source.
                return (source) => { return Source != null && Source.CurrentValue.Equals(source); };
            }
        }

        protected override bool PreventRenamesWhenPidsAreDifferent
        {
            get { return false; }
        }

        protected override bool UpdateSourceDropDownOnForceRename
        {
            get { return true; }
        }

        protected override bool AllowAutomaticSourceSwitchWhenSourceUnsupported
        {
            get { return false; }
        }

        private string Configuration { get; }

        /// <summary>
        /// Holds a list only while ConfigureChangedAttributes runs; ConfigureChannel walks this
        /// list.
        /// </summary>
        private List<IAttribute> ChangedAttributes { get; set; }

        public override void Initialize(InstrumentFramework.IDriverOperations driverOperations)
        {
            var cameraDriverOperations = (IDriverOperations)driverOperations;

            // For the no-camera source, any open session is closed, errors from closing are
            // ignored, and the attribute list is emptied.
            if (string.Equals("  !FirstSource", Source.CurrentValue))
            {
                try
                {
                   cameraDriverOperations.CloseSession();
                }
                catch { }
                AllCameraAttributes = Enumerable.Empty<IDriverAttribute>();
                return;
            }

            try
            {
                // OpenSession runs before CreateAllCameraAttributes. If either call throws,
                // AllCameraAttributes keeps its previous value and the exception message is posted
                // as a ConnectionFailed notification.
                cameraDriverOperations.OpenSession(Source.CurrentValue, Configuration);
                AllCameraAttributes = cameraDriverOperations.CreateAllCameraAttributes();
            }
            catch (Exception e)
            {
                notificationCollection.Add(NotificationFactory.AnnounceCustomError(string.Empty, e.Message, e.Message, notificationCollection, NotificationIdentifier.ConnectionFailed));
            }
        }

        public void ConfigureChangedAttributes(IDriverOperations driverOperations, IUpdateInformation updateInformation)
        {
            // Takes a snapshot of the attributes the update reports as changed. The list is
            // cleared after Configure returns, so a later pass does not apply them again.
            ChangedAttributes = updateInformation.ChangedDriverAttributes.ToList();
            Configure(driverOperations, updateInformation);
            ChangedAttributes.Clear();
        }

        public void Query(IDriverOperations driverOperations)
        {
            // Nothing is queried when SupportedSources is null or the selected source is not among
            // the supported ones.
            if (SupportedSources == null || !SupportedSources.CurrentValue.Contains(Source.CurrentValue))
            {
                return;
            }

            foreach (var attribute in AllCameraAttributes)
            {
                attribute.Query(driverOperations, null);
            }
        }

        public override IEnumerable<IViewModelAttribute> CreateConfigurationPaneViewModelAttributes(IInstrument instrument)
        {
            // The channel supplies no configuration pane attributes, selectable item, single table
            // row or group-by attribute. Its table rows come from CreateTableRowViewModels
            // instead.
            return Enumerable.Empty<IViewModelAttribute>();
        }

        public override ISelectableItemViewModel CreateSelectableItemViewModel(IInstrument instrument)
        {
            return null;
        }

        public override InstrumentFramework.ITableRowViewModel CreateTableRowViewModel(IInstrument instrument)
        {
            return null;
        }

        public override IEnumerable<IAttribute> GetChannelAttributesCausingLayoutChange()
        {
            return new List<IAttribute>();
        }

        public override IAttribute GetGroupByAttributeForTable()
        {
            return null;
        }

        public override IChannel Duplicate(IChannelCollection channelCollection)
        {
            return new Channel(this, channelCollection);
        }

        public void UpdateAttributesState(InstrumentFramework.IDriverOperations driverOperations)
        {
            var cameraDriverOperations = (IDriverOperations)driverOperations;
            foreach (IDriverAttribute attribute in AllCameraAttributes)
            { 
                // Makes one driver call per attribute to refresh that attribute's enabled state.
                cameraDriverOperations.UpdateEnabledState(attribute);
            }
        }

        public IEnumerable<ITableRowViewModel> CreateTableRowViewModels(IInstrument instrument, TableDataSource tableDataSource)
        {
            return tableDataSource.AddRows(instrument, AllCameraAttributes);
        }

        public override EnumValueInformation GetEnumValueForSource(string source, bool sourceAllowed, int group)
        {
            var deviceName = string.Empty;

            // The no-camera source shows its localized text instead of a device-and-source label.
            if ("  !FirstSource".Equals(source))
            {
                return new EnumValueInformation()
                {
                    ValueAsString = Resources.Strings.NoCameraDisplay,
                    Enabled = sourceAllowed,
                    Icon = null,
                    Group = group
                };
            }

            // Labels take the form "device : source". A discovered source takes its device name
            // from the capabilities. A source known only from the memento gets its device name
            // back from the saved display name. Any other source uses the missing-camera text.
            if (DeviceCapabilities.Sources.Contains(source))
            {
                deviceName = DeviceCapabilities.CapabilitiesForSource(source).DeviceName;
            }
            else if (memento.SelectedCameraName == source)
            {
                //  Device is not currently in the device list
                deviceName = memento.SelectedCameraDisplayName;
                //  The camera display name is the device name the camera name
                int index = deviceName.IndexOf(" : " + source);
                // Example: a saved display name "Dev1 : cam0" with source "cam0" gives index 4, so
                // the device name is "Dev1" and the final label is again "Dev1 : cam0".
                deviceName = deviceName.Substring(0, index);
            }
            else
            {
                deviceName = Resources.Strings.CameraMissingEnumItem;
            }
    
            var finalName = deviceName + " : " + source;

            return new EnumValueInformation()
            {
                ValueAsString = finalName,
                Enabled = sourceAllowed,
                Icon = null,
                Group = group
            };
        }

        protected override IEnumerable<IAttribute> CollectSynchronizedHardwareChannelAttributes()
        {
            // ImagePtr comes first, followed by every current camera attribute. The list is
            // rebuilt on each call, so it reflects any later change to AllCameraAttributes.
            var result = new List<IAttribute> { ImagePtr };
            result.AddRange(AllCameraAttributes);
            return result;
        }

        protected override IEnumerable<string> GetSupportedSources()
        {
            return DeviceCapabilities.Sources;
        }

        protected override void OnDiscoveredChannelsChanged()
        {
            // An unsupported source drops the attributes and forces a rebuild. A supported source
            // needs a rebuild only when no attributes are loaded yet.
            if (!SupportedSources.CurrentValue.Contains(Source.CurrentValue))
            {
                AllCameraAttributes = Enumerable.Empty<IDriverAttribute>();
                UpdateAttributeTree = true;
            }
            else
            {
                UpdateAttributeTree = !AllCameraAttributes.Any();
            }

            // The memento's refresh flag is set to the channel's decision, so both hold the same
            // value.
            memento.ForceCameraRefresh = UpdateAttributeTree;

            // Re-applies the source attribute's current pairs and value after the set of
            // discovered channels has changed.
            Source.UpdateSupportedEnumValueInformationPairsAndValue(
                Source.SupportedEnumValueInformationPairs, Source.CurrentValue);
        }

        protected override void ConfigureChannel(IDriverOperations driverOperations, SourceSearchNotificationHandler handler, IUpdateInformation updateInformation)
        {
            // The source is reconciled first. Automatic switching is off, so an unsupported source
            // stays selected and the method returns before writing anything to the driver.
            UpdateSourceAttribute(AllowAutomaticSourceSwitchWhenSourceUnsupported, handler);

            if (!SupportedSources.CurrentValue.Contains(Source.CurrentValue))
            {
                return;
            }

            // Only entries that are driver attributes are written; the null-conditional call skips
            // all other entries.
            foreach (var attribute in ChangedAttributes)
            {
				(attribute as IDriverAttribute)?.Configure(driverOperations, null);
            }
        }

        /// <summary>
        /// This channel exchanges nothing with configuration files, in either direction.
        /// </summary>
        protected override void ExchangeHardwareChannelConfiguration(IConfigurationLexicon lexicon, JContainer container, bool export)
        {
        }
    }
}
