using System.Windows.Controls;
using NationalInstruments.Controls;
using NationalInstruments.Controls.Tables.Model;
using NationalInstruments.Controls.Tables.View;
using NationalInstruments.Controls.Shell;
using NationalInstruments.InstrumentFramework.Document.Design;
using NationalInstruments.Controls.Primitives.Tables;

namespace NationalInstruments.InstrumentFramework.Camera.Controls
{
    /// <summary>
    /// Encapsulates behaviors for channel data viewer.
    /// </summary>
    public class TableNiDataGridBehavior : SctDataViewerBehavior
    {
        /// <summary>
        /// The cell template provider for an SCT-hosted <see cref="IScalableConfigurationTable" />
        /// </summary>
        public override ISctCellTemplateProvider CellTemplateProvider { get; } = new ShellSctCellTemplateProvider();

        /// <summary>
        /// Returns whether a cell has a popup.
        /// </summary>
        /// <param name="cell">The cell for which to test for popup.</param>
        /// <returns>A value indicating whether the cell has a popup or not.</returns>
        public override bool CellHasPopup(ICell cell)
        {
            // Every cell that is not a boolean gets a popup. Boolean cells get one only when the
            // base class says so.
            return base.CellHasPopup(cell) || !(cell.Value is bool);
        }

        /// <summary>
        /// Creates a new <see cref="ICellPopup"/> for the specified cell.
        /// </summary>
        /// <param name="table">The table.</param>
        /// <param name="cell">The cell for which to create the popup.</param>
        /// <returns>A new <see cref="ICellPopup"/>.</returns>
        public override ICellPopup CreateCellPopup(IScalableConfigurationTable table, ICell cell)
        {
            var doubleValue = cell.Value as ITableDataNumericValue<double>;
            var longValue =  cell.Value as ITableDataNumericValue<long>;
            if (cell.Column is TableDataColumn &&
                (doubleValue is not null || longValue is not null))
            {
                // Numeric values in the attribute column get a typed numeric popup, double taking
                // priority over long. All other cells fall back to the base popup.
                return doubleValue is not null ? new TableDataNumericPopup<double>(table, cell) : new TableDataNumericPopup<long>(table, cell);
            }

            return base.CreateCellPopup(table, cell);
        }

        /// <summary>
        /// Sets other properties on a column.
        /// </summary>
        /// <param name="columnDescriptor">The column descriptor associated with the current column.</param>
        /// <param name="column">The current column.</param>
        protected override void SetColumnProperties(ColumnDescriptor columnDescriptor, DataViewerTemplateColumn column)
        {
            base.SetColumnProperties(columnDescriptor, column);

            if (columnDescriptor.Column is TableDataColumn)
            {
                // Attribute-value columns stretch to fill the remaining width with a minimum of
                // 50. Other columns keep the base width with a minimum of 150.
                column.CanUserSort = false;
                column.Width = new DataViewerLength(1, DataViewerLengthUnitType.Star);
                column.MinWidth = 50;
            }
            else
            {
                column.MinWidth = 150;
            }

            // Sorting is turned off for every column, whichever branch ran above.
            column.CanUserSort = false;
        }

        /// <summary>
        /// Called when the behavior is attached.
        /// </summary>
        protected override void OnAttached()
        {
            base.OnAttached();
            // Extended mode allows selecting several rows, but the help panel reads only the first
            // one.
            this.DataViewer.SelectionMode = DataViewerSelectionMode.Extended;
        }
    }
}
