// Stand-in for the host's configuration table model: columns, rows, path cells, a data source
// that keeps rows in path order, and a table view model with selection and filters.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using NationalInstruments.Controls.Tables.Model;
using NationalInstruments.Controls.Tables.ViewModel;
using NationalInstruments.Core;

namespace NationalInstruments.Controls.Tables.Model
{
    /// <summary>Something captured.</summary>
    public interface IData
    {
    }

    /// <summary>A column of a table.</summary>
    public interface IDataColumn
    {
    }

    /// <summary>A message about a row.</summary>
    public interface IMessage<out T>
    {
    }

    /// <summary>A plain message.</summary>
    public class Message<T> : IMessage<T>
    {
    }

    /// <summary>The content of a table row.</summary>
    public interface IRowContent
    {
        /// <summary>Gets the cell values by column.</summary>
        IReadOnlyDictionary<IDataColumn, object> Values { get; }

        /// <summary>Gets or sets a value indicating whether the row is locked.</summary>
        bool IsLocked { get; set; }

        /// <summary>Gets the messages.</summary>
        IEnumerable<IMessage<IRowContent>> Messages { get; }

        /// <summary>Returns the values a cell offers.</summary>
        IEnumerable<object> AvailableValues(IDataColumn column);

        /// <summary>Sets a cell; returns whether it was set.</summary>
        bool SetValue(IDataColumn column, object newValue);

        /// <summary>Returns a cell's value.</summary>
        object GetValue(IDataColumn column);

        /// <summary>Returns whether a cell is set.</summary>
        bool IsSet(IDataColumn column);

        /// <summary>Returns whether a cell can be edited.</summary>
        bool IsEditable(IDataColumn column);
    }

    /// <summary>Rows from the first to the last, both included.</summary>
    public struct DataRowRange
    {
        /// <summary>Initializes a new instance of the <see cref="DataRowRange"/> struct.</summary>
        public DataRowRange(int firstRow, int lastRow)
        {
            FirstRow = firstRow;
            LastRow = lastRow;
        }

        /// <summary>Gets the first row.</summary>
        public int FirstRow { get; }

        /// <summary>Gets the last row.</summary>
        public int LastRow { get; }
    }

    /// <summary>Helpers for row ranges.</summary>
    public static class DataRowRangeExtensions
    {
        /// <summary>Returns the row indices of the ranges.</summary>
        public static IEnumerable<int> Indices(this IEnumerable<DataRowRange> ranges)
        {
            return ranges.SelectMany(range => Enumerable.Range(range.FirstRow, range.LastRow - range.FirstRow + 1));
        }
    }

    /// <summary>A path cell; it sorts by its text.</summary>
    public class PathData : IComparable
    {
        /// <summary>Initializes a new instance of the <see cref="PathData"/> class.</summary>
        public PathData(IEnumerable<string> elements, string separator)
        {
            Elements = elements.ToList();
            Separator = separator;
        }

        /// <summary>Gets the path elements.</summary>
        public IReadOnlyList<string> Elements { get; }

        /// <summary>Gets the separator.</summary>
        public string Separator { get; }

        /// <inheritdoc />
        public virtual int CompareTo(object other) => string.CompareOrdinal(ToString(), other?.ToString());

        /// <inheritdoc />
        public override string ToString() => string.Join(Separator, Elements);
    }

    /// <summary>A column.</summary>
    public class DataColumn : IDataColumn
    {
        /// <summary>Initializes a new instance of the <see cref="DataColumn"/> class.</summary>
        public DataColumn(XName name, string header)
        {
        }
    }

    /// <summary>The column that shows the tree.</summary>
    public class TreeColumn : DataColumn
    {
        /// <summary>Initializes a new instance of the <see cref="TreeColumn"/> class.</summary>
        public TreeColumn(XName name, string header, bool showsExpander)
            : base(name, header)
        {
        }
    }

    /// <summary>The column that holds each row's path.</summary>
    public class PathColumn : DataColumn
    {
        /// <summary>Initializes a new instance of the <see cref="PathColumn"/> class.</summary>
        public PathColumn()
            : base("Path", "Path")
        {
        }
    }

    /// <summary>Describes a column of a data source.</summary>
    public class ColumnDescriptor
    {
        /// <summary>Initializes a new instance of the <see cref="ColumnDescriptor"/> class.</summary>
        public ColumnDescriptor(IDataColumn column) => Column = column;

        /// <summary>Gets the column.</summary>
        public IDataColumn Column { get; }
    }

    /// <summary>Describes the tree column.</summary>
    public class TreeColumnDescriptor : ColumnDescriptor
    {
        private TreeColumnDescriptor(TreeColumn column)
            : base(column)
        {
        }

        /// <summary>Creates the descriptor of a tree column.</summary>
        public static TreeColumnDescriptor CreateNewDescriptor(TreeColumn column) => new TreeColumnDescriptor(column);
    }

    /// <summary>Describes the path column.</summary>
    public class PathColumnDescriptor : ColumnDescriptor
    {
        /// <summary>Initializes a new instance of the <see cref="PathColumnDescriptor"/> class.</summary>
        public PathColumnDescriptor(PathColumn column)
            : base(column)
        {
        }
    }

    /// <summary>Rows shown together.</summary>
    public class RowCollection
    {
        /// <summary>Raised when cell values changed; null row or column means any.</summary>
        public event Action<IRowContent, IDataColumn> RowColumnValueChanged;

        /// <summary>Raises <see cref="RowColumnValueChanged"/>.</summary>
        public void NotifyRowColumnValueChanged(IRowContent row, IDataColumn column) => RowColumnValueChanged?.Invoke(row, column);
    }

    /// <summary>A group of rows.</summary>
    public class RowGroup
    {
        /// <summary>Gets the rows.</summary>
        public RowCollection Rows { get; } = new RowCollection();
    }
}

namespace NationalInstruments.Controls.Tables.ViewModel
{
    /// <summary>A filter on rows.</summary>
    public class FilterDescription
    {
        /// <summary>Initializes a new instance of the <see cref="FilterDescription"/> class.</summary>
        public FilterDescription(Predicate<object> predicate, string description)
        {
            Predicate = predicate;
        }

        /// <summary>Gets what a shown row must match.</summary>
        public Predicate<object> Predicate { get; }
    }

    /// <summary>
    /// The view model of a configuration table: the rows its data source holds, filtered, and the
    /// selection.
    /// </summary>
    public class SctViewModel : ViewModelBase
    {
        private readonly List<FilterDescription> filters = new List<FilterDescription>();
        private List<FilterDescription> appliedFilters = new List<FilterDescription>();
        private List<DataRowRange> selection = new List<DataRowRange>();

        /// <summary>Initializes a new instance of the <see cref="SctViewModel"/> class.</summary>
        protected SctViewModel(InstrumentFramework.Document.Design.ContentDataSource dataSource)
        {
            DataSource = dataSource;
            dataSource.ViewModel = this;
        }

        /// <summary>Gets the data source.</summary>
        public InstrumentFramework.Document.Design.ContentDataSource DataSource { get; }

        /// <summary>Gets or sets the number of frozen columns.</summary>
        public int FrozenColumnCount { get; set; }

        /// <summary>Gets the number of selected rows.</summary>
        public int SelectedRowCount => selection.Indices().Count();

        /// <summary>Gets the rows the applied filters let through.</summary>
        public IEnumerable<IRowContent> VisibleRows => DataSource.Rows.Where(row => appliedFilters.All(filter => filter.Predicate(row))).ToList();

        /// <summary>Gets the shown groups.</summary>
        public IEnumerable<RowGroup> VisibleGroups { get; } = new[] { new RowGroup() };

        /// <summary>Called after rows were added.</summary>
        public virtual void RowsAdded(IRowContent[] addedRows, int[] indices) => NotifyPropertyChanged(nameof(VisibleRows));

        /// <summary>Called when the selection changed.</summary>
        public virtual void OnSelectionChanged(IEnumerable<DataRowRange> oldSelection, IEnumerable<DataRowRange> newSelection) => selection = newSelection.ToList();

        /// <summary>Removes the filters.</summary>
        public void ClearFilters() => filters.Clear();

        /// <summary>Adds a filter.</summary>
        public void AddFilterDescription(FilterDescription filter) => filters.Add(filter);

        /// <summary>Applies the filters.</summary>
        public void Filter()
        {
            appliedFilters = filters.ToList();
            NotifyPropertyChanged(nameof(VisibleRows));
        }

        /// <summary>Called after the rows were cleared.</summary>
        protected internal virtual void OnRowsCleared()
        {
            selection.Clear();
            NotifyPropertyChanged(nameof(VisibleRows));
        }
    }
}

namespace NationalInstruments.InstrumentFramework.Document.Design
{
    /// <summary>A numeric cell value.</summary>
    public interface ITableDataNumericValue<T>
    {
        /// <summary>Gets the value.</summary>
        T Value { get; }
    }

    /// <summary>A copy of a numeric cell value.</summary>
    public class TableDataMockNumericValue<T> : ITableDataNumericValue<T>
    {
        /// <summary>Initializes a new instance of the <see cref="TableDataMockNumericValue{T}"/> class.</summary>
        public TableDataMockNumericValue(ITableDataNumericValue<T> value) => Value = value.Value;

        /// <inheritdoc />
        public T Value { get; }
    }

    /// <summary>A column of instrument data.</summary>
    public class TableDataColumn : DataColumn
    {
        /// <summary>Initializes a new instance of the <see cref="TableDataColumn"/> class.</summary>
        public TableDataColumn(XName name, string header, Type dataType)
            : base(name, header)
        {
        }
    }

    /// <summary>
    /// Rows and columns of a configuration table; in tree mode the rows are kept in the order of
    /// their path cells.
    /// </summary>
    public class ContentDataSource
    {
        private readonly List<ColumnDescriptor> columns = new List<ColumnDescriptor>();
        private List<IRowContent> rows = new List<IRowContent>();
        private PathColumnDescriptor treeDescriptor;

        /// <summary>Gets the columns.</summary>
        public IEnumerable<ColumnDescriptor> Columns => columns;

        /// <summary>Gets the rows.</summary>
        public IList<IRowContent> Rows => rows;

        /// <summary>Gets or sets the view model shown from this source.</summary>
        internal SctViewModel ViewModel { get; set; }

        /// <summary>Gets the rows in their shown order.</summary>
        protected IList<IRowContent> ActiveRows => rows;

        /// <summary>Sets a cell of each row of the ranges; returns the rows that were set.</summary>
        public virtual IEnumerable<int> SetValue(IEnumerable<DataRowRange> rowRanges, IDataColumn column, object value)
        {
            return rowRanges.Indices().Where(index => rows[index].SetValue(column, value)).ToList();
        }

        /// <summary>Adds a column.</summary>
        protected void AddColumn(ColumnDescriptor descriptor) => columns.Add(descriptor);

        /// <summary>Shows the rows as a tree by the path column.</summary>
        protected void SetToTreebleMode(PathColumnDescriptor descriptor) => treeDescriptor = descriptor;

        /// <summary>Adds rows.</summary>
        protected void AddItems(IEnumerable<IRowContent> items)
        {
            var added = items.ToArray();
            rows.AddRange(added);
            if (treeDescriptor != null)
            {
                rows = rows.OrderBy(row => row.GetValue(treeDescriptor.Column), Comparer<object>.Create((a, b) => a is IComparable c ? c.CompareTo(b) : -1)).ToList();
            }

            ViewModel?.RowsAdded(added, added.Select(row => rows.IndexOf(row)).ToArray());
        }

        /// <summary>Removes all rows.</summary>
        protected void Clear()
        {
            rows.Clear();
            ViewModel?.OnRowsCleared();
        }
    }

    /// <summary>The view model of a table shown from a content data source.</summary>
    public class ContentSctViewModel : SctViewModel
    {
        /// <summary>Initializes a new instance of the <see cref="ContentSctViewModel"/> class.</summary>
        public ContentSctViewModel(ContentDataSource dataSource)
            : base(dataSource)
        {
        }
    }
}
