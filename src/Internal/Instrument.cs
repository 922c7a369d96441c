/*
 * Defines the camera instrument on top of the framework's base instrument. It has one channel, a
 * target selector and startup through the device manager, with no recording and no run-state
 * saving. At construction, and again whenever a default device is requested, it adds a "
 * !FirstSource" camera entry to the device manager if that entry is missing. This gives a
 * no-camera choice even when no hardware is listed. Configuration files are saved and loaded
 * through the driver operations. RefreshAttributes uses the memento and the device list to choose
 * between adding a default channel, re-querying the loaded attributes, or flagging the channel for
 * an attribute rebuild.
 */
using NationalInstruments.InstrumentFramework.Configuration;
using NationalInstruments.InstrumentFramework.Manifests;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using NationalInstruments.InstrumentFramework.Behavior;
using NationalInstruments.Composition;

namespace NationalInstruments.InstrumentFramework.Camera.Internal
{
    internal sealed class Instrument : BaseInstrument<InstrumentMemento, IDriverOperations, IDeviceCapabilities>
    {
        /// <summary>
        /// Used only as the load dialog's starting folder; the user may browse elsewhere.
        /// </summary>
        private const string CameraConfigurationFilesDirectory = @"c:\Users\Public\Documents\National Instruments\NI-IMAQdx\Data";

        public Instrument(InstrumentConstructorParameters parameters)
            : base(parameters)
        {
            // The base constructor has already run at this point, so DeviceManager is used here
            // after the base has set it up.
            AddNoCameraToDeviceManager();
        }

        public override bool SupportsRecording
        {
            get { return false; }
        }

        public override bool CanRecord => false;

        /// <summary>
        /// Capture support follows the data store even though recording is switched off.
        /// </summary>
        public override bool CanCapture => DataStore.CanCapture;
        public override IDataRecorderObserver RecorderObserver { get; set; }

        public override bool SupportsMultipleChannels
        {
            get { return false; }
        }

        public override bool ShowTargetSelector
        {
            get { return true; }
        }

        public override ViewType SupportedViewTypes
        {
            get { return ViewType.Instrument; }
        }

        public override bool SupportsSavingRunState
        {
            get { return false; }
        }

        public override StartupBehavior StartupBehavior => StartupBehavior.DeviceManager;

        public override bool SupportsExportConfigurationFile => false;

        protected override int DefaultNumberOfChannelsToAdd
        {
            get { return 1; }
        }

        protected override IDeviceDiscoveryNotificationFilter FilterForDeviceEvents
        {
            get { return Memento.NotificationFilter; }
        }

        public override IInstrumentViewModel CreateInstrumentViewModel(ICompositionHost host)
        {
            return new InstrumentViewModel(this, host);
        }

        public override IEnumerable<IAttributeSourceManager> CreateAttributeSourceManagersForInstruments()
        {
            return Enumerable.Empty<IAttributeSourceManager>();
        }

        public override void SaveConfiguration()
        {
            // Passes an empty path instead of asking the user for one, unlike LoadConfiguration.
            InstrumentOperations.DriverOperations.SaveConfiguration(string.Empty);
        }

        public void LoadConfiguration()
        {
            // CheckFileExists and ValidateNames are off, so any typed name is accepted.
            // AddExtension appends ".icd" when no extension is given.
            var openFileDialog = new System.Windows.Forms.OpenFileDialog()
            {
                Title = Resources.Strings.LoadConfiguration,
                AddExtension = true,
                CheckFileExists = false,
                DefaultExt = "icd",
                Filter = Resources.Strings.CameraConfiguration + "|*.icd",
                ValidateNames = false,
                InitialDirectory = CameraConfigurationFilesDirectory,
            };

            openFileDialog.ShowDialog();

            // A cancelled dialog leaves FileName empty, so nothing is loaded.
            if (string.IsNullOrEmpty(openFileDialog.FileName))
            {
                return;
            }

            InstrumentOperations.DriverOperations.LoadConfiguration(openFileDialog.FileName);
        }

        public void RefreshAttributes()
        {
            // The memento is read once into a local, so every check below works on the same
            // instance.
            var memento = Memento;
            if (memento == null)
            {
                return;
            }

            if (memento.SelectedCameraName == null && !DeviceManager.Devices.Any())
            {
                // empty camera list in MAX
                return;
            }
            
            if (memento.SelectedCameraName == null && DeviceManager.Devices.Any())
            {
                // non-empty camera list in MAX but no channel is configured, add the 
                //  first available camera
                AddDefaultChannels(DeviceManager);
                return;
            }
            
            // A camera is selected here. If its attributes are loaded, they are re-queried from
            // the driver. Otherwise the channel and the memento are both flagged for a rebuild,
            // and Source is marked dirty so it gets configured again.
            if (memento.SelectedChannel.AllCameraAttributes.Any())
            {
                InstrumentOperations.QueryConfiguration(Memento);
            }
            else
            {
                memento.SelectedChannel.UpdateAttributeTree = true;
                memento.ForceCameraRefresh = true;
                memento.SelectedChannel.Source.MarkDirty();
            }
        }

        public override void OnNotifyUpdateConfiguration()
        {
        }

        protected override IRunModeInformation CreateRunModeInformation()
        {
            return new RunModeInformation();
        }

        protected override IInstrumentOperations<InstrumentMemento, IDriverOperations> CreateInstrumentOperations(
            IDriverFactory driverFactory,
            IDriverOperations driverOperations,
            IInstrumentNotificationCollection notificationCollection)
        {
            // The instrument passes itself as the operations' data recorder.
            return new InstrumentOperations(driverFactory, driverOperations, notificationCollection){ DataRecorder = this };
        }

        protected override IConfigurationLexicon CreateConfigurationLexicon()
        {
            return new ConfigurationLexicon();
        }

        protected override string GetDefaultFunctionForDevice(IDeviceCapabilities deviceCapabilities)
        {
            // A camera has no function to choose, so the default is empty.
            return string.Empty;
        }

        protected override IDeviceInformation GetDefaultDevice(IDeviceManager deviceManager)
        {
            //  Even if the camera device manager was empty to start, add an *Unintialized* device if necessary
            AddNoCameraToDeviceManager();
            // Returns the first camera-type device, which can be the no-camera entry added just
            // above.
            return deviceManager.FirstOrDefault(DeviceType.Camera);
        }

        protected override InstrumentMemento CreateInstrumentMemento(
            IDeviceManager deviceManager,
            IChannelQueueManager channelQueueManager,
            IDriverAttributeFactory driverAttributeFactory)
        {
            return new InstrumentMemento(deviceManager, channelQueueManager, driverAttributeFactory, DriverFactory.CreateNameValidator(), NotificationCollection, Logger);
        }

        protected override bool TryGetCustomInstrumentErrorStrategy(Exception e, out IInstrumentErrorStrategy errorStrategy)
        {
            // Declines a custom error strategy; GetCustomExceptionTranslator likewise supplies no
            // translator.
            errorStrategy = null;
            return false;
        }

        protected override IExceptionTranslator GetCustomExceptionTranslator()
        {
            return null;
        }

        private void AddNoCameraToDeviceManager()
        {
            // The entry is added only once, so the repeated calls from the constructor and from
            // GetDefaultDevice do not duplicate it.
            if (DeviceManager.Devices.Contains("  !FirstSource"))
            {
                return;
            }

            // The entry is a present, normally connected device of DeviceType.Camera, so camera
            // lookups such as the one in GetDefaultDevice can return it.
            DeviceCreationInformation device = new DeviceCreationInformation(
                null,
                "  !FirstSource",
                new HelpSource(),
                DeviceType.Camera,
                0,
                "  !FirstSource",
                string.Empty,
                DeviceConnectionMode.Normal,
                DevicePresence.Present,
                default(SyncDomainInfo));

            DeviceManager.AddDevices(new[] { device });
        }
    }
}
