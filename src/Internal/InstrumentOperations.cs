using NationalInstruments.Core;
using System.Collections.Generic;
using System.Linq;

namespace NationalInstruments.InstrumentFramework.Camera.Internal
{
    /// <summary>
    /// The InstrumentOperations class.
    /// </summary>
    /// <seealso cref="NationalInstruments.InstrumentFramework.BaseInstrumentOperations{NationalInstruments.InstrumentFramework.Camera.Internal.InstrumentMemento,NationalInstruments.InstrumentFramework.Camera.IDriverOperations}" />
    /// <seealso cref="NationalInstruments.InstrumentFramework.IPollingInstrumentOperations{NationalInstruments.InstrumentFramework.Camera.Internal.InstrumentMemento,NationalInstruments.InstrumentFramework.Camera.IDriverOperations}" />
    /// <seealso cref="NationalInstruments.InstrumentFramework.ITriggeredInstrumentOperations{NationalInstruments.InstrumentFramework.Camera.Internal.InstrumentMemento,NationalInstruments.InstrumentFramework.Camera.IDriverOperations}" />
    internal sealed class InstrumentOperations : BaseInstrumentOperations<InstrumentMemento, IDriverOperations>, IPollingInstrumentOperations<InstrumentMemento, IDriverOperations>, ITriggeredInstrumentOperations<InstrumentMemento, IDriverOperations>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="InstrumentOperations"/> class.
        /// </summary>
        /// <param name="driverFactory">The driver factory.</param>
        /// <param name="driverOperations">The driver operations.</param>
        /// <param name="notificationCollection">A collection of user-facing notifications.</param>
        public InstrumentOperations(IDriverFactory driverFactory, IDriverOperations driverOperations, IInstrumentNotificationCollection notificationCollection)
            : base(driverFactory, driverOperations, notificationCollection)
        {
        }

        /// <summary>
        /// Gets or sets the instrument data store used by this instrument to store captured data.
        /// </summary>
        public override IDataStore DataStore { get; set; }

        /// <summary>
        /// Gets the instrument data recorder used by the triggering interface to save triggered data.
        /// </summary>
        public IDataRecorder DataRecorder { get; set; }

        /// <summary>
        /// Gets the polling interval.
        /// </summary>
        /// <value>
        /// The polling interval.
        /// </value>
        public double GetPollInterval(InstrumentMemento instrumentMemento)
        {
            // Same value for every memento; any unit is set by the polling caller, not here.
            return 30d;
        }

        /// <summary>
        /// Queries the instrument configuration from the proxy interface.
        /// </summary>
        /// <param name="instrumentMemento">The instrument memento.</param>
        public override void QueryConfiguration(InstrumentMemento instrumentMemento)
        {
            // Skips queries until the driver is validated, so no channel queries the driver before
            // then.
            if (!Validated)
            {
                return;
            }

            foreach (Channel channel in instrumentMemento.Channels)
            {
                channel.Query(DriverOperations);
            }
        }

        /// <summary>
        /// Internal method to update the instrument configuration to the proxy interface without performing attribute update strategy.
        /// </summary>
        /// <param name="instrumentMemento">The instrument memento.</param>
        /// <param name="updateInformation">The update information.</param>
        public override void UpdateConfiguration(InstrumentMemento instrumentMemento, IUpdateInformation updateInformation)
        {
            foreach (Channel channel in instrumentMemento.Channels)
            {
                channel.ConfigureChangedAttributes(DriverOperations, updateInformation);
            }
        }

        /// <summary>
        /// Initializes operations and hardware interfaces prior to the driver going into its running state.
        /// </summary>
        /// <param name="instrumentMemento">The instrument memento.</param>
        public override void Start(InstrumentMemento instrumentMemento)
        {
            base.Start(instrumentMemento);
            // Start, Stop, UpdateImmediateAttributes and Read all lock the memento, so a polling
            // read never meets a half-changed source state.
            lock (instrumentMemento)
            {
                // The camera source is read-only while the driver runs; Stop restores read/write
                // access.
                instrumentMemento.SelectedChannel.Source.MarkReadOnly();
                instrumentMemento.SelectedChannel.UpdateAttributesState(DriverOperations);
            }
        }

        /// <summary>
        /// Called after the driver is done running and is moving back into an idle state.
        /// </summary>
        /// <param name="instrumentMemento">The instrument memento.</param>
        public override void Stop(InstrumentMemento instrumentMemento)
        {
            base.Stop(instrumentMemento);
            lock (instrumentMemento)
            {
                // Exceptions while returning to idle are swallowed so that Stop always completes
                // once base.Stop has run.
                try
                {
                    instrumentMemento.SelectedChannel.Source.UpdateReadWriteAccess();
                    instrumentMemento.SelectedChannel.Query(DriverOperations);
                }
                catch
                {
                    // Errors while restoring the idle state are ignored.
                }
            }
        }

        /// <summary>
        /// Called to perform additional configuration work for changed immediate driver attributes during an update.
        /// </summary>
        /// <param name="instrumentMemento">The instrument memento.</param>
        /// <param name="changedImmediateDriverAttributes">The changed immediate driver attributes.</param>
        public override void UpdateImmediateAttributes(InstrumentMemento instrumentMemento, IEnumerable<IAttribute> changedImmediateDriverAttributes)
        {
            lock (instrumentMemento)
            {
                foreach (var attribute in changedImmediateDriverAttributes)
                {
                    (attribute as IDriverAttribute)?.Configure(DriverOperations, null);
                }

                // The source is read-only only while running (set in Start), so configuration is
                // re-queried only during a run.
                if (instrumentMemento.SelectedChannel.Source.Access == AttributeAccess.ReadOnly)
                {
                    QueryConfiguration(instrumentMemento);
                }
            }
        }

        /// <summary>
        /// Executes this instance by reading the latest image.
        /// </summary>
        /// <param name="instrumentMemento">The instrument memento.</param>        
        public void Execute(InstrumentMemento instrumentMemento)
        {
            Read(instrumentMemento);
        }

        /// <summary>
        /// Cancels this instance.
        /// </summary>
        public void Cancel()
        {
            DriverOperations.Abort();
        }

        /// <inheritdoc/>
        public override bool ShouldClearConfiguration(IUpdateInformation updateInformation)
        {
            return DefaultShouldClearConfiguration(updateInformation);
        }


        private void Read(InstrumentMemento instrumentMemento)
        {
            // Nothing changes when no frame is available; the image attribute changes only on a
            // successful read.
            if (DriverOperations.TryRead(out var imagePtr, out var bufferNumber))
            {
                lock (instrumentMemento)
                {
                    // The driver's image pointer is stored as a long;
                    // InstrumentViewModel.OnChangeAttributes turns it back into an IntPtr when
                    // ImagePtr is in the changed set.
                    instrumentMemento.SelectedChannel.ImagePtr.CurrentValue = (long)imagePtr;
                    // Marking it dirty reports a new frame even when the pointer value is the same
                    // as last time.
                    instrumentMemento.SelectedChannel.ImagePtr.MarkDirty();
                }
            }
        }
    }
}
