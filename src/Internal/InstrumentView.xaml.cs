/*
 * Hosts the camera instrument's visualization as a WPF control whose XAML bindings resolve against
 * the view model passed in.
 */
using System.Windows;
using System.Windows.Controls;
using NationalInstruments.InstrumentFramework.Document.Design;

namespace NationalInstruments.InstrumentFramework.Camera.Internal
{
    /// <summary>
    /// Interaction logic for InstrumentView.xaml
    /// </summary>
    internal partial class InstrumentView : UserControl, IInstrumentView
    {
        public InstrumentView(IInstrumentViewModel instrumentViewModel)
        {
            InitializeComponent();
            // The same view model becomes the binding source and is also exposed through
            // InstrumentViewModel for IInstrumentView.
            DataContext = instrumentViewModel;
            InstrumentViewModel = instrumentViewModel;
        }

        public IInstrumentViewModel InstrumentViewModel { get; }
    }
}
