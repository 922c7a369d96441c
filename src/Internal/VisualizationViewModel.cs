/*
 * Watches the instrument's channel collection for as long as its view model lives: the constructor
 * registers it as a finalize observer and a channel collection observer, and FinalizeViewModel
 * removes the channel observer. Added or removed channels are ignored; only an update acts.
 */
using System.Collections.Generic;

namespace NationalInstruments.InstrumentFramework.Camera.Internal
{
    /// <summary>
    /// View model used for camera tab and attribute table.
    /// </summary>
    internal sealed class VisualizationViewModel : BaseViewModel, IChannelCollectionObserver, IFinalizeViewModelObserver
    {
        private readonly InstrumentViewModel instrumentViewModel;
        private readonly InstrumentMemento instrumentMemento;

        public VisualizationViewModel(InstrumentViewModel instrumentViewModel, InstrumentMemento instrumentMemento)
        {
            this.instrumentViewModel = instrumentViewModel;
            this.instrumentMemento = instrumentMemento;
            instrumentViewModel.AddFinalizeObserver(this);
            this.instrumentViewModel.Instrument.AddChannelCollectionObserver(this);
        }

        public void OnAddChannels(IChannelCollection channelCollection, IEnumerable<IChannel> channels)
        {
        }

        public void OnRemoveChannels(IChannelCollection channelCollection, IEnumerable<IChannel> channels)
        {
        }

        public void UpdateChannels(IChannelCollection channelCollection, IEnumerable<IChannel> channels)
        {
            // Marks the selected channel's attribute tree for update before OnCameraChange runs;
            // SelectedChannel must not be null here, or this throws.
            instrumentMemento.SelectedChannel!.UpdateAttributeTree = true;
            instrumentViewModel.OnCameraChange();
        }

        public void FinalizeViewModel()
        {
            this.instrumentViewModel.Instrument.RemoveChannelCollectionObserver(this);
        }
    }
}
