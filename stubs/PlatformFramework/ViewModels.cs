// Stand-in for the host framework's instrument view models: they hear of changed attributes and
// run the action lists registered with them.
using System.Collections.Generic;
using System.Linq;
using NationalInstruments.Composition;
using NationalInstruments.Controls.Tables.Model;
using NationalInstruments.Core;
using NationalInstruments.InstrumentFramework.Resources;

namespace NationalInstruments.InstrumentFramework
{
    /// <summary>A view of an instrument.</summary>
    public interface IInstrumentView
    {
        /// <summary>Gets the view model.</summary>
        IInstrumentViewModel InstrumentViewModel { get; }
    }

    /// <summary>A channel's view model.</summary>
    public interface IChannelViewModel
    {
    }

    /// <summary>Told when a view model is finalized.</summary>
    public interface IFinalizeViewModelObserver
    {
        /// <summary>Called when the view model is finalized.</summary>
        void FinalizeViewModel();
    }

    /// <summary>The view model of an instrument.</summary>
    public interface IInstrumentViewModel
    {
        /// <summary>Gets the instrument.</summary>
        IInstrument Instrument { get; }

        /// <summary>Called with the attributes a hardware update changed.</summary>
        void OnChangeAttributes(IInstrument instrument, IReadOnlyCollection<IAttribute> attributes);

        /// <summary>Registers an action list.</summary>
        void AddAttributeActionList(IViewModelAttributeActionList actionList);

        /// <summary>Unregisters an action list.</summary>
        void RemoveAttributeActionList(IViewModelAttributeActionList actionList);

        /// <summary>Selects channels.</summary>
        void SelectChannels(IEnumerable<IChannelViewModel> channels);
    }

    /// <summary>Base of view models.</summary>
    public class BaseViewModel : ViewModelBase
    {
    }
}

namespace NationalInstruments.InstrumentFramework.Document.Design
{
    /// <summary>
    /// The base of instrument view models: registered with the instrument, it runs the registered
    /// action lists for the attributes each hardware update changed.
    /// </summary>
    public abstract class BaseInstrumentViewModel : BaseViewModel, IInstrumentViewModel
    {
        private readonly List<IViewModelAttributeActionList> actionLists = new List<IViewModelAttributeActionList>();
        private IModelAttributeActionList modelAttributeActionList;

        /// <summary>Initializes a new instance of the view model.</summary>
        protected BaseInstrumentViewModel(IInstrument instrument, ICompositionHost host)
        {
            Instrument = instrument;
            ((IInstrumentUpdates)instrument).AddViewModel(this);
        }

        /// <inheritdoc />
        public IInstrument Instrument { get; }

        /// <summary>Gets the captured data.</summary>
        public abstract IEnumerable<IData> CaptureData { get; }

        /// <summary>Gets a value indicating whether data can be captured now.</summary>
        public abstract bool CanCapture { get; }

        /// <summary>Gets a value indicating whether capture is supported.</summary>
        public abstract bool SupportsCapture { get; }

        /// <summary>Creates the visualization view.</summary>
        public abstract IInstrumentView CreateVisualizationView();

        /// <inheritdoc />
        public virtual void OnChangeAttributes(IInstrument instrument, IReadOnlyCollection<IAttribute> attributes)
        {
            (modelAttributeActionList ??= CreateModelAttributeActionList()).OnChangeAttributes(attributes.Intersect(GetAttributesCausingLayoutChange()));
            actionLists.ToList().ForEach(actionList => actionList.OnChangeAttributes(attributes));
        }

        /// <inheritdoc />
        public void AddAttributeActionList(IViewModelAttributeActionList actionList) => actionLists.Add(actionList);

        /// <inheritdoc />
        public void RemoveAttributeActionList(IViewModelAttributeActionList actionList) => actionLists.Remove(actionList);

        /// <inheritdoc />
        public void SelectChannels(IEnumerable<IChannelViewModel> channels)
        {
        }

        /// <summary>Adds an observer told when the view model is finalized.</summary>
        public void AddFinalizeObserver(IFinalizeViewModelObserver observer)
        {
        }

        /// <summary>Creates the model action list.</summary>
        protected abstract IModelAttributeActionList CreateModelAttributeActionList();

        /// <summary>Returns the attributes that change the layout.</summary>
        protected abstract IEnumerable<IAttribute> GetAttributesCausingLayoutChange();
    }
}
