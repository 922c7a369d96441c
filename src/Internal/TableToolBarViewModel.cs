using System.Windows;
using NationalInstruments.Controls.Tables.ViewModel;
using NationalInstruments.Controls.Shell;
using NationalInstruments.Core;
using NationalInstruments.Shell;
using NationalInstruments.InstrumentFramework.Camera.Resources;

namespace NationalInstruments.InstrumentFramework.Camera.Internal
{
    /// <summary>
    /// Tool bar view model for the attribute table.
    /// </summary>
    public class TableToolBarViewModel : SctToolBarViewModel
    {
        /// <summary>
        /// Creates a new instance of TableToolBarViewModel.
        /// </summary>
        /// <param name="instrument">The instrument whose attributes are refreshed.</param>
        /// <param name="viewModel">The <see cref="SctViewModel"/> for which to create the view model. A value of
        /// null is not valid.</param>
        public TableToolBarViewModel(IInstrument instrument, SctViewModel viewModel)
            : base(viewModel)
        {
            // The instrument is cast to the concrete Instrument type, so any other IInstrument
            // implementation throws here.
            this.instrument = (Instrument)instrument;
        }

        private Instrument instrument;

        /// <summary>
        /// Updates the view model UI commands.
        /// </summary>
        protected override void UpdateCommands()
        {
            // Items are added in display order: the table commands, then a separator and Refresh,
            // then a separator and the filter controls.
            AddTreebleCommands();

            Items.Add(CreateVerticalSeparator(HorizontalAlignment.Left));
            Items.Add(CreateShellButton(RefreshCommand()));

            Items.Add(CreateVerticalSeparator(HorizontalAlignment.Left));
            AddFilterControls(((TableViewModel)ViewModel).OnFilterTextChanged);
        }

        private ICommandEx RefreshCommand()
        {
            // The can-execute check always returns true, so Refresh stays enabled whatever the
            // selection or connection state.
            var command = new ShellRelayCommand(HandleRefreshAttributes, (parameter, host, documentEditSite) => true)
            {
                UniqueId = "SCT.ResfreshAttributes",
                LabelTitle = Strings.RefreshAttributes,
                UIType = "button",
                SmallImageSource = Images.RefreshAttributes_16x16,
            };
            return command;
        }

        private void HandleRefreshAttributes(ICommandParameter parameter, Composition.ICompositionHost host, DocumentEditSite site)
        {
            // The refresh is wrapped in an UpdateAction with RespectHardwareProperty and run
            // through UpdateHardwareWithAction, so it goes through the instrument's hardware
            // update path instead of being called directly.
            var updateAction = new UpdateAction(() => {
                                instrument.RefreshAttributes();
            }, UpdateBehavior.RespectHardwareProperty);
            instrument.UpdateHardwareWithAction(updateAction);
        }
    }
}
