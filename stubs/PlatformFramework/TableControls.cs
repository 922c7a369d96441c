// Stand-in for the host's configuration table controls (WPF-facing): the table control attaches
// its behavior, asks it for column properties, and shows the view model's rows; the table tool bar
// hands filter text to its handler.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using NationalInstruments.Controls.Primitives.Tables;
using NationalInstruments.Controls.Tables.Model;
using NationalInstruments.Controls.Tables.View;
using NationalInstruments.Controls.Tables.ViewModel;
using NationalInstruments.Core;
using NationalInstruments.Shell;

namespace NationalInstruments.Controls.Primitives.Tables
{
    /// <summary>How rows are selected.</summary>
    public enum DataViewerSelectionMode
    {
        /// <summary>Several rows.</summary>
        Extended,
    }

    /// <summary>Units of a column width.</summary>
    public enum DataViewerLengthUnitType
    {
        /// <summary>A share of the remaining width.</summary>
        Star,
    }

    /// <summary>A column width.</summary>
    public struct DataViewerLength
    {
        /// <summary>Initializes a new instance of the <see cref="DataViewerLength"/> struct.</summary>
        public DataViewerLength(double value, DataViewerLengthUnitType unitType)
        {
        }
    }

    /// <summary>A column of a data viewer.</summary>
    public class DataViewerTemplateColumn
    {
        /// <summary>Gets or sets a value indicating whether users can sort by the column.</summary>
        public bool CanUserSort { get; set; } = true;

        /// <summary>Gets or sets the width.</summary>
        public DataViewerLength Width { get; set; }

        /// <summary>Gets or sets the minimum width.</summary>
        public double MinWidth { get; set; }
    }

    /// <summary>Shows rows in columns.</summary>
    public class DataViewer : ItemsControl
    {
        /// <summary>Gets or sets how rows are selected.</summary>
        public DataViewerSelectionMode SelectionMode { get; set; }
    }
}

namespace NationalInstruments.Controls.Tables.View
{
    /// <summary>A configuration table.</summary>
    public interface IScalableConfigurationTable
    {
    }

    /// <summary>A cell of a table.</summary>
    public interface ICell
    {
        /// <summary>Gets the value.</summary>
        object Value { get; }

        /// <summary>Gets the column.</summary>
        IDataColumn Column { get; }

        /// <summary>Gets the row.</summary>
        IRowContent Row { get; }
    }

    /// <summary>A popup that edits a cell.</summary>
    public interface ICellPopup
    {
    }

    /// <summary>Provides cell templates.</summary>
    public interface ISctCellTemplateProvider
    {
    }

    /// <summary>A popup that edits a cell.</summary>
    public class CellPopup : ICellPopup
    {
        /// <summary>Initializes a new instance of the <see cref="CellPopup"/> class.</summary>
        public CellPopup(IScalableConfigurationTable table, ICell cell)
        {
        }
    }

    /// <summary>Behavior of a table's data viewer.</summary>
    public abstract class SctDataViewerBehavior
    {
        /// <summary>Gets the data viewer attached to.</summary>
        public DataViewer DataViewer { get; private set; }

        /// <summary>Gets the provider of cell templates.</summary>
        public abstract ISctCellTemplateProvider CellTemplateProvider { get; }

        /// <summary>Returns whether a cell has a popup: cells that offer values do.</summary>
        public virtual bool CellHasPopup(ICell cell) => cell.Row.AvailableValues(cell.Column).Any();

        /// <summary>Creates the popup of a cell.</summary>
        public virtual ICellPopup CreateCellPopup(IScalableConfigurationTable table, ICell cell) => new CellPopup(table, cell);

        /// <summary>Attaches to a data viewer.</summary>
        internal void Attach(DataViewer dataViewer)
        {
            DataViewer = dataViewer;
            OnAttached();
        }

        /// <summary>Sets a column's properties.</summary>
        internal void ApplyColumnProperties(ColumnDescriptor columnDescriptor, DataViewerTemplateColumn column) => SetColumnProperties(columnDescriptor, column);

        /// <summary>Sets a column's properties.</summary>
        protected virtual void SetColumnProperties(ColumnDescriptor columnDescriptor, DataViewerTemplateColumn column)
        {
        }

        /// <summary>Called when attached.</summary>
        protected virtual void OnAttached()
        {
        }
    }

    /// <summary>A configuration table control: its data viewer shows the view model's rows.</summary>
    public class ScalableConfigurationTable : ContentControl, IScalableConfigurationTable
    {
        /// <summary>The view model property.</summary>
        public static readonly DependencyProperty ViewModelProperty = DependencyProperty.Register(
            nameof(ViewModel), typeof(SctViewModel), typeof(ScalableConfigurationTable), new PropertyMetadata(null, (d, e) => ((ScalableConfigurationTable)d).OnViewModelChanged((SctViewModel)e.OldValue, (SctViewModel)e.NewValue)));

        private SctDataViewerBehavior behavior;

        /// <summary>Initializes a new instance of the <see cref="ScalableConfigurationTable"/> class.</summary>
        public ScalableConfigurationTable() => Content = DataViewer;

        /// <summary>Gets the data viewer.</summary>
        public DataViewer DataViewer { get; } = new DataViewer();

        /// <summary>Gets or sets the view model.</summary>
        public SctViewModel ViewModel
        {
            get => (SctViewModel)GetValue(ViewModelProperty);
            set => SetValue(ViewModelProperty, value);
        }

        /// <summary>Gets or sets the behavior.</summary>
        public SctDataViewerBehavior Behavior
        {
            get => behavior;
            set
            {
                behavior = value;
                Build();
            }
        }

        private void Build()
        {
            if (behavior == null || ViewModel == null)
            {
                return;
            }

            behavior.Attach(DataViewer);
            foreach (var descriptor in ViewModel.DataSource.Columns)
            {
                behavior.ApplyColumnProperties(descriptor, new DataViewerTemplateColumn());
            }

            DataViewer.ItemsSource = ViewModel.VisibleRows;
        }

        private void OnViewModelChanged(SctViewModel oldViewModel, SctViewModel newViewModel)
        {
            if (oldViewModel != null)
            {
                oldViewModel.PropertyChanged -= OnRowsChanged;
            }

            if (newViewModel != null)
            {
                newViewModel.PropertyChanged += OnRowsChanged;
            }

            Build();
        }

        private void OnRowsChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e) => DataViewer.ItemsSource = ViewModel.VisibleRows;
    }
}

namespace NationalInstruments.Controls.Shell
{
    /// <summary>The shell's cell template provider.</summary>
    public class ShellSctCellTemplateProvider : ISctCellTemplateProvider
    {
    }
}

namespace NationalInstruments.Controls
{
    /// <summary>A popup that edits a numeric cell.</summary>
    public class TableDataNumericPopup<T> : CellPopup
    {
        /// <summary>Initializes a new instance of the <see cref="TableDataNumericPopup{T}"/> class.</summary>
        public TableDataNumericPopup(IScalableConfigurationTable table, ICell cell)
            : base(table, cell)
        {
        }
    }
}

namespace NationalInstruments.Controls.Tables.ViewModel
{
    /// <summary>The tool bar of a configuration table.</summary>
    public abstract class SctToolBarViewModel
    {
        /// <summary>Initializes a new instance of the <see cref="SctToolBarViewModel"/> class.</summary>
        protected SctToolBarViewModel(SctViewModel viewModel) => ViewModel = viewModel;

        /// <summary>Gets the table's view model.</summary>
        public SctViewModel ViewModel { get; }

        /// <summary>Gets the tool bar items.</summary>
        public ObservableCollection<object> Items { get; } = new ObservableCollection<object>();

        /// <summary>Fills the tool bar.</summary>
        public void Initialize(ShellToolBar toolBar)
        {
            Items.Clear();
            UpdateCommands();
            toolBar.ItemsSource = Items;
        }

        /// <summary>Adds the tool bar items.</summary>
        protected abstract void UpdateCommands();

        /// <summary>Adds the tree commands.</summary>
        protected void AddTreebleCommands()
        {
        }

        /// <summary>Creates a separator.</summary>
        protected object CreateVerticalSeparator(HorizontalAlignment alignment) => new Separator { HorizontalAlignment = alignment };

        /// <summary>Creates a button that runs the command.</summary>
        protected object CreateShellButton(ICommandEx command)
        {
            var button = new Button { Content = command.LabelTitle };
            button.Click += (s, e) => (command as ShellRelayCommand)?.Execute(null, null, null);
            return button;
        }

        /// <summary>Adds a filter box that hands its text to the handler.</summary>
        protected void AddFilterControls(Action<string, ICollection<TextChange>> filterTextChanged)
        {
            var filterBox = new TextBox();
            filterBox.TextChanged += (s, e) => filterTextChanged(filterBox.Text, e.Changes);
            Items.Add(filterBox);
        }
    }
}
