/*
 * Code-behind for the instrument view: it binds the given view model as DataContext and also
 * exposes it through InstrumentViewModel.
 */
using System.Windows.Controls;

namespace NationalInstruments.InstrumentFramework.Camera.Internal
{
    internal partial class ImageView : UserControl, IInstrumentView
    {
        public ImageView(IInstrumentViewModel instrumentViewModel)
        {
            InitializeComponent();

            DataContext = instrumentViewModel;
            InstrumentViewModel = instrumentViewModel;
        }

        public IInstrumentViewModel InstrumentViewModel { get; }
    }
}
