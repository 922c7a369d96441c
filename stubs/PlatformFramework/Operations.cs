// Stand-in for the host framework's instrument operations.
using System.Collections.Generic;

namespace NationalInstruments.InstrumentFramework
{
    /// <summary>Operations the host polls while the instrument runs.</summary>
    public interface IPollingInstrumentOperations<TMemento, TDriverOperations>
    {
        /// <summary>Returns the poll interval in milliseconds.</summary>
        double GetPollInterval(TMemento instrumentMemento);

        /// <summary>Runs one poll.</summary>
        void Execute(TMemento instrumentMemento);
    }

    /// <summary>Operations that record triggered data and can be cancelled.</summary>
    public interface ITriggeredInstrumentOperations<TMemento, TDriverOperations>
    {
        /// <summary>Gets or sets the recorder of triggered data.</summary>
        IDataRecorder DataRecorder { get; set; }

        /// <summary>Cancels the run.</summary>
        void Cancel();
    }

    /// <summary>
    /// The base of instrument operations; they are validated once they have configured the driver
    /// for the first time.
    /// </summary>
    public abstract class BaseInstrumentOperations<TMemento, TDriverOperations> : IInstrumentOperations<TMemento, TDriverOperations>
        where TDriverOperations : IDriverOperations
    {
        /// <summary>Initializes a new instance of the operations.</summary>
        protected BaseInstrumentOperations(IDriverFactory driverFactory, TDriverOperations driverOperations, IInstrumentNotificationCollection notificationCollection)
        {
            DriverOperations = driverOperations;
        }

        /// <inheritdoc />
        public TDriverOperations DriverOperations { get; }

        /// <summary>Gets a value indicating whether the driver was configured once.</summary>
        public bool Validated { get; internal set; }

        /// <summary>Gets or sets the data store.</summary>
        public abstract IDataStore DataStore { get; set; }

        /// <inheritdoc />
        public abstract void QueryConfiguration(TMemento instrumentMemento);

        /// <inheritdoc />
        public abstract void UpdateConfiguration(TMemento instrumentMemento, IUpdateInformation updateInformation);

        /// <inheritdoc />
        public abstract void UpdateImmediateAttributes(TMemento instrumentMemento, IEnumerable<IAttribute> changedImmediateDriverAttributes);

        /// <inheritdoc />
        public abstract bool ShouldClearConfiguration(IUpdateInformation updateInformation);

        /// <summary>Starts the driver's acquisition.</summary>
        public virtual void Start(TMemento instrumentMemento)
        {
            DriverOperations.Start();
            Validated = true;
        }

        /// <summary>Stops the driver's acquisition.</summary>
        public virtual void Stop(TMemento instrumentMemento)
        {
            DriverOperations.Stop();
        }

        /// <summary>Pending changes are dropped when the whole configuration is re-read.</summary>
        protected bool DefaultShouldClearConfiguration(IUpdateInformation updateInformation)
        {
            return updateInformation.UpdateBehavior == UpdateBehavior.UpdateAll;
        }
    }
}
