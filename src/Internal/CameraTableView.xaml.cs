using System;
using System.Windows;
using System.Windows.Controls;
using NationalInstruments.Shell;
using NationalInstruments.SourceModel;
using NationalInstruments.Core;
using NationalInstruments.Controls;

namespace NationalInstruments.InstrumentFramework.Camera.Internal
{
    /// <summary>
    /// Interaction logic for TableView.xaml
    /// </summary>
    internal partial class TableView : UserControl, IInstrumentView
    {
        #region IInstrumentView Properties

        /// <summary>
        /// Gets the instrument view model.
        /// </summary>
        public IInstrumentViewModel InstrumentViewModel { get; }

        #endregion

        #region Constructor

        /// <summary>
        /// Creates a new instance of TableView.
        /// </summary>
        /// <param name="viewModel">The data context for this view.</param>
        public TableView(Instrument instrument, TableViewModel viewModel)
        {
            InitializeComponent();
            this.DataContext = viewModel;
            // The view model must already be assigned as DataContext before the toolbar is built,
            // because the toolbar reads it through the same view model.
            InstrumentViewModel = viewModel.InstrumentViewModel;

            // Add SCT toolbar header row
            var toolBarViewModel = new TableToolBarViewModel(instrument, viewModel);
            toolBarViewModel.Initialize(this._sctToolBar);

            // Merges the Industry skin brushes so that resources the table templates look up by
            // key resolve inside this control.
            Resources.MergedDictionaries.Add(new ResourceDictionary { Source = new Uri("pack://application:,,,/NationalInstruments.Controls.SkinProviders.Industry;component/SystemSkins/All/Themes/Brushes.System.xaml") });
        }

        #endregion
    }
}
