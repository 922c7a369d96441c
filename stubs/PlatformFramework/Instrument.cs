// Stand-in for the host framework's instrument: it builds the instrument's parts through the
// plug-in's overrides, adds and removes channels, runs hardware updates and tells view models.
using System;
using System.Collections.Generic;
using System.Linq;
using NationalInstruments.Composition;
using NationalInstruments.Core;
using NationalInstruments.InstrumentFramework;
using NationalInstruments.InstrumentFramework.Behavior;
using NationalInstruments.InstrumentFramework.Configuration;
using NationalInstruments.InstrumentFramework.Manifests;
using Newtonsoft.Json.Linq;

namespace NationalInstruments.Composition
{
    /// <summary>The composition host the host application hands to what it creates.</summary>
    public interface ICompositionHost
    {
    }

    /// <summary>Exports an instrument factory under the instrument's name.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ExportInstrumentFactoryAttribute : Attribute
    {
        /// <summary>Initializes a new instance of the <see cref="ExportInstrumentFactoryAttribute"/> class.</summary>
        public ExportInstrumentFactoryAttribute(string name)
        {
            Name = name;
        }

        /// <summary>Gets the instrument name.</summary>
        public string Name { get; }
    }
}

namespace NationalInstruments.InstrumentFramework.Manifests
{
    /// <summary>How an instrument starts.</summary>
    public enum StartupBehavior
    {
        /// <summary>Channels come from the device manager; none is added at creation.</summary>
        DeviceManager,
    }

    /// <summary>The views an instrument supports.</summary>
    [Flags]
    public enum ViewType
    {
        /// <summary>The instrument view.</summary>
        Instrument = 1,
    }
}

namespace NationalInstruments.InstrumentFramework.Behavior
{
    /// <summary>Information about the run mode.</summary>
    public interface IRunModeInformation
    {
    }

    /// <summary>Plain run-mode information.</summary>
    public class RunModeInformation : IRunModeInformation
    {
    }

    /// <summary>A custom way to handle instrument errors.</summary>
    public interface IInstrumentErrorStrategy
    {
    }

    /// <summary>Translates driver exceptions.</summary>
    public interface IExceptionTranslator
    {
    }
}

namespace NationalInstruments.InstrumentFramework
{
    /// <summary>The framework's driver contract.</summary>
    public interface IDriverOperations
    {
        /// <summary>Starts acquiring.</summary>
        void Start();

        /// <summary>Stops acquiring.</summary>
        void Stop();

        /// <summary>Aborts acquiring.</summary>
        void Abort();
    }

    /// <summary>Creates driver attributes.</summary>
    public interface IDriverAttributeFactory
    {
    }

    /// <summary>Validates channel names.</summary>
    public interface INameValidator
    {
    }

    /// <summary>Creates the driver of an instrument.</summary>
    public interface IDriverFactory : IDriverAttributeFactory
    {
        /// <summary>Creates the driver operations.</summary>
        IDriverOperations CreateDriverOperations();

        /// <summary>Creates the name validator.</summary>
        INameValidator CreateNameValidator();
    }

    /// <summary>Presentation of instrument panels.</summary>
    public enum InstrumentPanelsPresentation
    {
    }

    /// <summary>Stores captured data.</summary>
    public interface IDataStore
    {
        /// <summary>Gets a value indicating whether data can be captured.</summary>
        bool CanCapture { get; }
    }

    /// <summary>A data store holding nothing.</summary>
    public class DataStore : IDataStore
    {
        /// <inheritdoc />
        public bool CanCapture => false;
    }

    /// <summary>Hears of recordings.</summary>
    public interface IDataRecorderObserver
    {
    }

    /// <summary>Records data.</summary>
    public interface IDataRecorder
    {
    }

    /// <summary>What the host hands to an instrument factory.</summary>
    public class InstrumentConstructorParameters
    {
        /// <summary>Initializes a new instance of the <see cref="InstrumentConstructorParameters"/> class.</summary>
        public InstrumentConstructorParameters(IDeviceManager deviceManager, IDriverFactory driverFactory, IInstrumentNotificationCollection notificationCollection, ICeipLogger logger)
        {
            DeviceManager = deviceManager;
            DriverFactory = driverFactory;
            NotificationCollection = notificationCollection;
            Logger = logger;
        }

        /// <summary>Gets the device manager.</summary>
        public IDeviceManager DeviceManager { get; }

        /// <summary>Gets the driver factory.</summary>
        public IDriverFactory DriverFactory { get; }

        /// <summary>Gets the notification collection.</summary>
        public IInstrumentNotificationCollection NotificationCollection { get; }

        /// <summary>Gets the logger.</summary>
        public ICeipLogger Logger { get; }
    }

    /// <summary>Creates instruments; exported under the instrument's name.</summary>
    public interface IInstrumentFactory
    {
        /// <summary>Gets the weight that orders factories.</summary>
        double Weight { get; }

        /// <summary>Gets the name.</summary>
        string Name { get; }

        /// <summary>Gets the description.</summary>
        string Description { get; }

        /// <summary>Gets the signal type.</summary>
        string SignalType { get; }

        /// <summary>Gets a value indicating whether the instrument has input channels.</summary>
        bool HasInputChannels { get; }

        /// <summary>Gets a value indicating whether the instrument has output channels.</summary>
        bool HasOutputChannels { get; }

        /// <summary>Gets the panel presentations.</summary>
        IEnumerable<InstrumentPanelsPresentation> SupportedPanelsPresentations { get; }

        /// <summary>Gets a value indicating whether channels can be expanded.</summary>
        bool SupportsChannelExpansion { get; }

        /// <summary>Gets a value indicating whether usage is logged.</summary>
        bool EnableUsageLogger { get; }

        /// <summary>Creates an instrument.</summary>
        IInstrument CreateInstrument(InstrumentConstructorParameters parameters);
    }

    /// <summary>An action run before a hardware update of the given behavior.</summary>
    public class UpdateAction
    {
        /// <summary>Initializes a new instance of the <see cref="UpdateAction"/> class.</summary>
        public UpdateAction(Action action, UpdateBehavior updateBehavior)
        {
            Action = action;
            UpdateBehavior = updateBehavior;
        }

        /// <summary>Gets the action.</summary>
        public Action Action { get; }

        /// <summary>Gets the update behavior.</summary>
        public UpdateBehavior UpdateBehavior { get; }
    }

    /// <summary>What the framework itself calls on an instrument.</summary>
    internal interface IInstrumentUpdates
    {
        void BeginUpdate();

        void EndUpdate();

        void AddViewModel(IInstrumentViewModel viewModel);
    }

    /// <summary>Adds and removes an instrument's channels.</summary>
    public interface IChannelQueueManager
    {
        /// <summary>Adds a channel for the source.</summary>
        IChannel AddChannel(string source);

        /// <summary>Creates a channel for the source in the place of the channel.</summary>
        IChannel ReplaceChannel(IChannel channel, string source);

        /// <summary>Removes the channel.</summary>
        void RemoveChannel(IChannel channel);
    }

    /// <summary>An instrument.</summary>
    public interface IInstrument
    {
        /// <summary>Gets the memento.</summary>
        BaseInstrumentMemento Memento { get; }

        /// <summary>Gets the channel queue manager.</summary>
        IChannelQueueManager ChannelQueueManager { get; }

        /// <summary>Runs the action, then updates the hardware by its behavior.</summary>
        void UpdateHardwareWithAction(UpdateAction action);

        /// <summary>Adds a channel-collection observer.</summary>
        void AddChannelCollectionObserver(IChannelCollectionObserver observer);

        /// <summary>Removes a channel-collection observer.</summary>
        void RemoveChannelCollectionObserver(IChannelCollectionObserver observer);

        /// <summary>Writes the configuration into the container.</summary>
        void ExportConfiguration(JContainer container);

        /// <summary>Reads the configuration from the container.</summary>
        void ImportConfiguration(JContainer container);
    }

    /// <summary>The operations of an instrument.</summary>
    public interface IInstrumentOperations<TMemento, TDriverOperations>
    {
        /// <summary>Gets the driver operations.</summary>
        TDriverOperations DriverOperations { get; }

        /// <summary>Queries the configuration.</summary>
        void QueryConfiguration(TMemento instrumentMemento);

        /// <summary>Configures the changed attributes.</summary>
        void UpdateConfiguration(TMemento instrumentMemento, IUpdateInformation updateInformation);

        /// <summary>Configures changed immediate attributes.</summary>
        void UpdateImmediateAttributes(TMemento instrumentMemento, IEnumerable<IAttribute> changedImmediateDriverAttributes);

        /// <summary>Starts running.</summary>
        void Start(TMemento instrumentMemento);

        /// <summary>Stops running.</summary>
        void Stop(TMemento instrumentMemento);

        /// <summary>Returns whether pending changes are dropped before configuring.</summary>
        bool ShouldClearConfiguration(IUpdateInformation updateInformation);
    }

    /// <summary>
    /// The base of instruments: it creates the memento, driver operations, operations, lexicon,
    /// run-mode information and data store, and adds no channel by itself.
    /// </summary>
    public abstract class BaseInstrument<TMemento, TDriverOperations, TDeviceCapabilities> : IInstrument, IDataRecorder, IInstrumentUpdates
        where TMemento : BaseInstrumentMemento
        where TDriverOperations : class, IDriverOperations
        where TDeviceCapabilities : IDeviceCapabilities
    {
        private readonly List<IChannelCollectionObserver> channelCollectionObservers = new List<IChannelCollectionObserver>();
        private readonly List<IInstrumentViewModel> viewModels = new List<IInstrumentViewModel>();
        private int updateDepth;
        private UpdateBehavior pendingBehavior = UpdateBehavior.DoNothing;
        private bool running;

        /// <summary>Initializes a new instance of the instrument from what the host hands in.</summary>
        protected BaseInstrument(InstrumentConstructorParameters parameters)
        {
            DeviceManager = parameters.DeviceManager;
            DriverFactory = parameters.DriverFactory;
            NotificationCollection = parameters.NotificationCollection;
            Logger = parameters.Logger;
            ChannelQueueManager = new QueueManager(this);
            Memento = CreateInstrumentMemento(DeviceManager, ChannelQueueManager, DriverFactory);
            InstrumentOperations = CreateInstrumentOperations(DriverFactory, (TDriverOperations)DriverFactory.CreateDriverOperations(), NotificationCollection);
            Lexicon = CreateConfigurationLexicon();
            CreateRunModeInformation();
            DataStore = new DataStore();
            DeviceManager.DevicesChanged += OnDevicesChanged;
        }

        /// <summary>Gets the memento.</summary>
        public TMemento Memento { get; }

        BaseInstrumentMemento IInstrument.Memento => Memento;

        /// <inheritdoc />
        public IChannelQueueManager ChannelQueueManager { get; }

        /// <summary>Gets the poll interval in milliseconds.</summary>
        public double PollInterval => ((IPollingInstrumentOperations<TMemento, TDriverOperations>)InstrumentOperations).GetPollInterval(Memento);

        /// <summary>Gets the operations.</summary>
        public IInstrumentOperations<TMemento, TDriverOperations> InstrumentOperations { get; }

        /// <summary>Gets the lexicon.</summary>
        public IConfigurationLexicon Lexicon { get; }

        /// <summary>Gets the device manager.</summary>
        public IDeviceManager DeviceManager { get; }

        /// <summary>Gets the driver factory.</summary>
        protected IDriverFactory DriverFactory { get; }

        /// <summary>Gets the notification collection.</summary>
        protected IInstrumentNotificationCollection NotificationCollection { get; }

        /// <summary>Gets the logger.</summary>
        protected ICeipLogger Logger { get; }

        /// <summary>Gets the data store.</summary>
        protected IDataStore DataStore { get; }

        /// <summary>Gets a value indicating whether recording is supported.</summary>
        public abstract bool SupportsRecording { get; }

        /// <summary>Gets a value indicating whether it can record now.</summary>
        public abstract bool CanRecord { get; }

        /// <summary>Gets a value indicating whether data can be captured.</summary>
        public abstract bool CanCapture { get; }

        /// <summary>Gets or sets the observer.</summary>
        public abstract IDataRecorderObserver RecorderObserver { get; set; }

        /// <summary>Gets a value indicating whether there can be several channels.</summary>
        public abstract bool SupportsMultipleChannels { get; }

        /// <summary>Gets a value indicating whether the target selector shows.</summary>
        public abstract bool ShowTargetSelector { get; }

        /// <summary>Gets the supported views.</summary>
        public abstract ViewType SupportedViewTypes { get; }

        /// <summary>Gets a value indicating whether the run state is saved.</summary>
        public abstract bool SupportsSavingRunState { get; }

        /// <summary>Gets how the instrument starts.</summary>
        public abstract StartupBehavior StartupBehavior { get; }

        /// <summary>Gets a value indicating whether a configuration file can be exported.</summary>
        public abstract bool SupportsExportConfigurationFile { get; }

        /// <summary>Gets the number of channels AddDefaultChannels adds.</summary>
        protected abstract int DefaultNumberOfChannelsToAdd { get; }

        /// <summary>Gets the filter for device discovery events.</summary>
        protected abstract IDeviceDiscoveryNotificationFilter FilterForDeviceEvents { get; }

        /// <summary>Creates the instrument's view model.</summary>
        public abstract IInstrumentViewModel CreateInstrumentViewModel(ICompositionHost host);

        /// <summary>Creates the attribute source managers.</summary>
        public abstract IEnumerable<IAttributeSourceManager> CreateAttributeSourceManagersForInstruments();

        /// <summary>Saves the driver's configuration.</summary>
        public abstract void SaveConfiguration();

        /// <summary>Called when the configuration was updated.</summary>
        public abstract void OnNotifyUpdateConfiguration();

        /// <inheritdoc />
        public void AddChannelCollectionObserver(IChannelCollectionObserver observer) => channelCollectionObservers.Add(observer);

        /// <inheritdoc />
        public void RemoveChannelCollectionObserver(IChannelCollectionObserver observer) => channelCollectionObservers.Remove(observer);

        /// <inheritdoc />
        public void ExportConfiguration(JContainer container) => Memento.ExchangeConfiguration(Lexicon, container, true);

        /// <inheritdoc />
        public void ImportConfiguration(JContainer container) => Memento.ExchangeConfiguration(Lexicon, container, false);

        /// <inheritdoc />
        public void UpdateHardwareWithAction(UpdateAction action)
        {
            BeginUpdate();
            try
            {
                action.Action();
                if (Rank(action.UpdateBehavior) > Rank(pendingBehavior))
                {
                    pendingBehavior = action.UpdateBehavior == UpdateBehavior.UpdateAll ? UpdateBehavior.UpdateAll : UpdateBehavior.RespectHardwareProperty;
                }
            }
            finally
            {
                EndUpdate();
            }
        }

        /// <summary>Starts running.</summary>
        public void Start()
        {
            if (running)
            {
                throw new InvalidOperationException("The instrument is running already.");
            }

            InstrumentOperations.Start(Memento);
            running = true;
            NotifyViewModels(Enumerable.Empty<IAttribute>());
        }

        /// <summary>Runs one poll.</summary>
        public void Poll()
        {
            if (!running)
            {
                throw new InvalidOperationException("The instrument is not running; start it first.");
            }

            ((IPollingInstrumentOperations<TMemento, TDriverOperations>)InstrumentOperations).Execute(Memento);
            NotifyViewModels(Enumerable.Empty<IAttribute>());
        }

        /// <summary>Stops running.</summary>
        public void Stop()
        {
            if (!running)
            {
                return;
            }

            InstrumentOperations.Stop(Memento);
            running = false;
            Memento.UpdateAttributeAccess(false);
            NotifyViewModels(Enumerable.Empty<IAttribute>());
        }

        /// <summary>Aborts running.</summary>
        public void Cancel()
        {
            ((ITriggeredInstrumentOperations<TMemento, TDriverOperations>)InstrumentOperations).Cancel();
            Stop();
        }

        void IInstrumentUpdates.BeginUpdate() => BeginUpdate();

        void IInstrumentUpdates.EndUpdate() => EndUpdate();

        void IInstrumentUpdates.AddViewModel(IInstrumentViewModel viewModel) => viewModels.Add(viewModel);

        /// <summary>Adds DefaultNumberOfChannelsToAdd channels for the default device.</summary>
        protected void AddDefaultChannels(IDeviceManager deviceManager)
        {
            var device = GetDefaultDevice(deviceManager);
            for (int i = 0; device != null && i < DefaultNumberOfChannelsToAdd; i++)
            {
                ChannelQueueManager.AddChannel(device.Source);
            }
        }

        /// <summary>Creates the run-mode information.</summary>
        protected abstract IRunModeInformation CreateRunModeInformation();

        /// <summary>Creates the operations.</summary>
        protected abstract IInstrumentOperations<TMemento, TDriverOperations> CreateInstrumentOperations(IDriverFactory driverFactory, TDriverOperations driverOperations, IInstrumentNotificationCollection notificationCollection);

        /// <summary>Creates the lexicon.</summary>
        protected abstract IConfigurationLexicon CreateConfigurationLexicon();

        /// <summary>Returns the default function of a device.</summary>
        protected abstract string GetDefaultFunctionForDevice(TDeviceCapabilities deviceCapabilities);

        /// <summary>Returns the device AddDefaultChannels uses.</summary>
        protected abstract IDeviceInformation GetDefaultDevice(IDeviceManager deviceManager);

        /// <summary>Creates the memento.</summary>
        protected abstract TMemento CreateInstrumentMemento(IDeviceManager deviceManager, IChannelQueueManager channelQueueManager, IDriverAttributeFactory driverAttributeFactory);

        /// <summary>Returns a custom error strategy for the exception.</summary>
        protected abstract bool TryGetCustomInstrumentErrorStrategy(Exception e, out IInstrumentErrorStrategy errorStrategy);

        /// <summary>Returns a custom exception translator.</summary>
        protected abstract IExceptionTranslator GetCustomExceptionTranslator();

        private static int Rank(UpdateBehavior behavior) =>
            behavior == UpdateBehavior.DoNothing ? 0 : behavior == UpdateBehavior.UpdateAll ? 2 : 1;

        private void BeginUpdate() => updateDepth++;

        private void EndUpdate()
        {
            if (--updateDepth > 0)
            {
                return;
            }

            var behavior = pendingBehavior;
            pendingBehavior = UpdateBehavior.DoNothing;
            UpdateHardware(behavior);
        }

        private void UpdateHardware(UpdateBehavior behavior)
        {
            if (behavior == UpdateBehavior.DoNothing)
            {
                return;
            }

            var changed = Memento.SynchronizedAttributes.Where(attribute => attribute.IsDirty).ToList();
            changed.ForEach(attribute => attribute.ClearDirty());
            var changedDriverAttributes = changed.OfType<IDriverAttribute>().Cast<IAttribute>().ToList();
            var updateInformation = new UpdateInformation(behavior, changedDriverAttributes.Where(attribute => attribute.UpdateBehavior != UpdateBehavior.Immediate).ToList());
            var immediate = changedDriverAttributes.Where(attribute => attribute.UpdateBehavior == UpdateBehavior.Immediate).ToList();
            if (InstrumentOperations.ShouldClearConfiguration(updateInformation))
            {
                updateInformation = new UpdateInformation(behavior, new List<IAttribute>());
                immediate.Clear();
            }

            if (Memento.Channels.Any())
            {
                if (immediate.Any())
                {
                    InstrumentOperations.UpdateImmediateAttributes(Memento, immediate);
                }

                InstrumentOperations.UpdateConfiguration(Memento, updateInformation);
                ((BaseInstrumentOperations<TMemento, TDriverOperations>)InstrumentOperations).Validated = true;
                if (behavior == UpdateBehavior.UpdateAll)
                {
                    InstrumentOperations.QueryConfiguration(Memento);
                }
            }

            NotifyViewModels(changed);
        }

        private void NotifyViewModels(IEnumerable<IAttribute> changedEarlier)
        {
            var changed = changedEarlier.Concat(Memento.SynchronizedAttributes.Where(attribute => attribute.IsDirty)).Distinct().ToList();
            changed.ForEach(attribute => attribute.ClearDirty());
            foreach (var viewModel in viewModels.ToList())
            {
                viewModel.OnChangeAttributes(this, changed);
            }
        }

        private void OnDevicesChanged(IEnumerable<string> deviceNames)
        {
            var filter = FilterForDeviceEvents;
            if (filter == null || !filter.ShouldNotify(deviceNames))
            {
                return;
            }

            UpdateHardwareWithAction(new UpdateAction(
                () => Memento.DeviceDiscoveryObservers.ToList().ForEach(observer => observer.OnDevicesChanged()),
                filter.GetUpdateBehavior(deviceNames)));
        }

        /// <summary>Adds a channel through the memento and initializes it; removes channels.</summary>
        private sealed class QueueManager : IChannelQueueManager
        {
            private readonly BaseInstrument<TMemento, TDriverOperations, TDeviceCapabilities> instrument;

            public QueueManager(BaseInstrument<TMemento, TDriverOperations, TDeviceCapabilities> instrument) => this.instrument = instrument;

            private readonly Queue<Action> requests = new Queue<Action>();
            private bool busy;

            public IChannel AddChannel(string source) => Add(source, null);

            public IChannel ReplaceChannel(IChannel channel, string source) => Add(source, channel);

            public void RemoveChannel(IChannel channel)
            {
                Run(() =>
                {
                    var memento = instrument.Memento;
                    memento.RemoveChannel(channel);
                    memento.OnChannelsRemoved(new[] { channel }, new DeviceListInformation());
                    instrument.channelCollectionObservers.ToList().ForEach(observer => observer.OnRemoveChannels(memento, new[] { channel }));
                });
            }

            /// <summary>Runs a request, or queues it while an earlier one runs (an observer may ask for another channel).</summary>
            private void Run(Action request)
            {
                requests.Enqueue(request);
                if (busy)
                {
                    return;
                }

                busy = true;
                try
                {
                    while (requests.Count > 0)
                    {
                        requests.Dequeue()();
                    }
                }
                finally
                {
                    busy = false;
                }
            }

            /// <summary>Creates the channel while the one it replaces still stands, then puts it in that one's place.</summary>
            private IChannel Add(string source, IChannel replaced)
            {
                IChannel channel = null;
                Run(() => instrument.UpdateHardwareWithAction(new UpdateAction(
                    () =>
                    {
                        var memento = instrument.Memento;
                        var device = instrument.DeviceManager.Devices.FirstOrDefault(d => d.Source == source);
                        channel = memento.AddChannel(
                            new ChannelSpecification(
                                source,
                                device?.ProductIdentifier ?? 0,
                                device?.DeviceConnectionMode ?? DeviceConnectionMode.Normal,
                                device?.DevicePresence ?? DevicePresence.NotPresent),
                            replaced);
                        channel.Initialize(instrument.InstrumentOperations.DriverOperations);
                        if (replaced != null)
                        {
                            memento.OnChannelsRemoved(new[] { replaced }, new DeviceListInformation());
                        }

                        memento.OnChannelsAdded(new[] { channel }, new DeviceListInformation());
                        foreach (var observer in instrument.channelCollectionObservers.ToList())
                        {
                            if (replaced != null)
                            {
                                observer.OnRemoveChannels(memento, new[] { replaced });
                            }

                            observer.OnAddChannels(memento, new[] { channel });
                            observer.UpdateChannels(memento, memento.Channels);
                        }
                    },
                    UpdateBehavior.UpdateAll)));
                return channel;
            }
        }
    }
}

namespace NationalInstruments.Core
{
    /// <summary>Holds back hardware updates until it is disposed, then runs them.</summary>
    public sealed class InstrumentUpdateLock : IDisposable
    {
        private readonly IInstrumentUpdates instrument;

        /// <summary>Initializes a new instance of the <see cref="InstrumentUpdateLock"/> class.</summary>
        public InstrumentUpdateLock(IInstrument instrument)
        {
            this.instrument = (IInstrumentUpdates)instrument;
            this.instrument.BeginUpdate();
        }

        /// <inheritdoc />
        public void Dispose() => instrument.EndUpdate();
    }
}
