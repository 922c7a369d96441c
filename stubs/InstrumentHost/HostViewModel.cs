// Stand-in for the model side of the plug-in's InstrumentViewModel and VisualizationViewModel,
// which are WPF and do not load under Mono: after each camera change it rebuilds the camera combo
// box, forces the re-selection the channel asks for, and keeps the memento's selected camera.
using System.Collections.Generic;
using System.Linq;
using NationalInstruments.Controls;
using NationalInstruments.Controls.Tables.Model;
using NationalInstruments.InstrumentFramework;
using NationalInstruments.InstrumentFramework.Camera.Internal;
using NationalInstruments.InstrumentFramework.Document.Design;
using NationalInstruments.InstrumentFramework.Internal;
using NationalInstruments.InstrumentFramework.Resources;
using CameraStrings = NationalInstruments.InstrumentFramework.Camera.Resources.Strings;

namespace InstrumentHost
{
    /// <summary>
    /// The host program's plain instrument view model: the instrument reports changed attributes
    /// to it, and it observes the instrument's channel collection, as VisualizationViewModel does.
    /// </summary>
    internal sealed class HostViewModel : BaseInstrumentViewModel, IChannelCollectionObserver
    {
        /// <summary>Initializes a new instance of the <see cref="HostViewModel"/> class.</summary>
        /// <param name="instrument">The instrument that the view model is connected to.</param>
        public HostViewModel(Instrument instrument)
            : base(instrument, null)
        {
            instrument.AddChannelCollectionObserver(this);
        }

        /// <summary>Gets the camera combo box, as InstrumentViewModel.OnCameraChange builds it.</summary>
        public IEnumViewModelAttribute CameraSource { get; private set; }

        /// <inheritdoc />
        public override IEnumerable<IData> CaptureData => null;

        /// <inheritdoc />
        public override bool CanCapture => false;

        /// <inheritdoc />
        public override bool SupportsCapture => false;

        /// <summary>Gets the instrument's memento.</summary>
        private InstrumentMemento InstrumentMemento => (InstrumentMemento)this.Instrument.Memento;

        /// <inheritdoc />
        public override IInstrumentView CreateVisualizationView() => null;

        /// <inheritdoc />
        public override void OnChangeAttributes(IInstrument instrument, IReadOnlyCollection<IAttribute> attributes)
        {
            base.OnChangeAttributes(instrument, attributes);
            if (this.InstrumentMemento.Channels.Any() && attributes.Contains(this.InstrumentMemento.SelectedChannel.Source))
            {
                this.OnCameraChange();
            }
        }

        /// <inheritdoc />
        public void OnAddChannels(IChannelCollection channelCollection, IEnumerable<IChannel> channels)
        {
        }

        /// <inheritdoc />
        public void OnRemoveChannels(IChannelCollection channelCollection, IEnumerable<IChannel> channels)
        {
        }

        /// <inheritdoc />
        public void UpdateChannels(IChannelCollection channelCollection, IEnumerable<IChannel> channels)
        {
            this.InstrumentMemento.SelectedChannel.UpdateAttributeTree = true;
            this.OnCameraChange();
        }

        /// <inheritdoc />
        protected override IModelAttributeActionList CreateModelAttributeActionList() =>
            AttributeActionListFactory.CreateModelAttributeActionList(this.NotifyPropertyChanged);

        /// <inheritdoc />
        protected override IEnumerable<IAttribute> GetAttributesCausingLayoutChange() => Enumerable.Empty<IAttribute>();

        /// <summary>Rebuilds the combo box, forces the re-selection the channel asks for, and keeps the selected camera.</summary>
        private void OnCameraChange()
        {
            var channel = this.InstrumentMemento.SelectedChannel;
            var strategy = new EnumViewModelAttributeStrategyForEnumAttributeWithChannelRemoveCreate<string>(this.Instrument, channel.Source);
            this.CameraSource = channel.Source.CreateEnumViewModelAttribute(this.Instrument, null, CameraStrings.SelectedCamera, EnumControlType.Combo, strategy);
            if (channel.UpdateAttributeTree && this.InstrumentMemento.ForceCameraRefresh)
            {
                this.CameraSource.CurrentValueAsString = this.CameraSource.CurrentValueAsString;
                this.InstrumentMemento.ForceCameraRefresh = false;
            }

            channel.UpdateAttributeTree = false;
            this.InstrumentMemento.SelectedCameraName = channel.Source.CurrentValue;
            this.InstrumentMemento.SelectedCameraDisplayName = channel.Source.CurrentValueAsString;
        }
    }
}
