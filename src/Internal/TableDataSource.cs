/*
 * Builds a tree-shaped attribute table for the camera instrument. Each driver attribute's
 * "::"-separated Tag becomes a path, ancestor paths not yet present get read-only parent rows, and
 * every row carries a running index so the table keeps creation order instead of sorting by path.
 * Init must run before rows are added or values are set, because both use the stored instrument
 * view model. AddRows and RemoveRows work as a pair: RemoveRows unregisters the attribute action
 * lists that AddRows registered and resets the numbering, so a rebuilt table starts again at index
 * 0.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NationalInstruments.Controls.Tables.Model;
using NationalInstruments.Core;
using NationalInstruments.InstrumentFramework.Document.Design;
using NationalInstruments.Shell;
using System.Xml.Linq;
using NationalInstruments.InstrumentFramework;
using NationalInstruments.InstrumentFramework.Camera.Internal;
using NationalInstruments.Composition;

namespace NationalInstruments.InstrumentFramework.Camera.Internal
{
    /// <summary>
    /// A path value whose ordering comes from the row index it was created with, not from its path
    /// elements.
    /// </summary>
    internal class PathDataUnsorted : PathData
    {
        private readonly int rowIndex;

        public PathDataUnsorted(IEnumerable<string> elements, string separator, int rowIndex)
            : base(elements, separator)
        {
            this.rowIndex = rowIndex;
        }

        public override int CompareTo(object other)
        {
            PathDataUnsorted otherPath = other as PathDataUnsorted;
            if (otherPath == null)
            {
                // Anything that is not a PathDataUnsorted, null included, counts as smaller, so
                // this path sorts after it.
                return 1;
            }
            // Rows numbered 0, 1 and 2 sort in that order whatever their paths are, so parents
            // created just before their children stay above them.
            return rowIndex.CompareTo(otherPath.rowIndex);
        }
    }

    internal class TableDataSource : ContentDataSource
    {
        private List<string> parents;

        private int rowIndex;

        private readonly List<ITableRowViewModel> tableViewModels = new List<ITableRowViewModel>();
        private readonly List<TableRowContent> tableContents = new List<TableRowContent>();
        private readonly List<IViewModelAttributeActionList> attributeActionLists = new List<IViewModelAttributeActionList>();
        
        public TableDataSource()
        {
            // The table has three columns: a tree column, the path column that shapes the tree,
            // and a Value column holding each attribute's current value as an object.
            var treeColumn = new TreeColumn((XName)"TreeColumn", Resources.Strings.AttributeName, true);
            AddColumn(TreeColumnDescriptor.CreateNewDescriptor(treeColumn));

            PathColumn = new PathColumn();
            var pathColumnDescriptor = new PathColumnDescriptor(PathColumn);
            AddColumn(pathColumnDescriptor);

            AttributeColumn = new TableDataColumn(XName.Get("Value"), Resources.Strings.AttributeValue, typeof(object));
            var attributeColumnDescriptor = new ColumnDescriptor(AttributeColumn);
            AddColumn(attributeColumnDescriptor);

            // Set the 'Path' to the tree column for a table data source.
            SetToTreebleMode(pathColumnDescriptor);
        }

        public IList<IRowContent> TableRowsContent => ActiveRows;

        public PathColumn PathColumn { get; }

        public TableDataColumn AttributeColumn { get; }

        public IInstrumentViewModel InstrumentViewModel { get; private set; }

        public override IEnumerable<int> SetValue(IEnumerable<DataRowRange> rowRanges, IDataColumn column, object value)
        {
            // The instrument stays under an update lock while the edit is applied, so
            // InstrumentViewModel must already have been set by Init.
            using (new InstrumentUpdateLock(InstrumentViewModel.Instrument))
            {
                return base.SetValue(rowRanges, column, value);
            }
        }

        public void Init(IInstrumentViewModel instrumentViewModel)
        {
            InstrumentViewModel = instrumentViewModel;

            rowIndex = 0;
        }

        /// <summary>
        /// Add all row elements for channel attributes.
        /// </summary>
        /// <param name="instrument">The instrument.</param>
        /// <param name="attributes">Attributes</param>
        /// <returns>The driver attribute table row view models.</returns>
        public IEnumerable<ITableRowViewModel> AddRows(IInstrument instrument, IEnumerable<IDriverAttribute> attributes)
        {
            // Parent de-duplication starts fresh on each call, while rowIndex is reset only by
            // Init and RemoveRows.
            parents = new List<string>();

            tableViewModels.Clear();
            tableContents.Clear();

            // Create viewmodels and content for all attributes.
            foreach (IDriverAttribute attribute in attributes)
            {
                var attrViewModel = ((IViewModelAttributeFactory)attribute).CreateViewModelAttribute(instrument, null);

                // Add attribute actions.
                foreach (IViewModelAttributeActionList attributeActionList in ((IViewModelAttributeActionListProvider)attrViewModel).CreateViewModelAttributeActionLists())
                {
                    // Each action list is registered with the view model and also kept here,
                    // because RemoveRows needs the same instances to unregister them.
                    InstrumentViewModel.AddAttributeActionList(attributeActionList);
                    this.attributeActionLists.Add(attributeActionList);
                }

                var tableRowViewModel = new TableRowViewModel(attrViewModel);

                tableViewModels.Add(tableRowViewModel);

                AddAttributeRow(instrument, tableRowViewModel, attribute, attrViewModel);
            }

            // Add all of the row contents together.
            AddItems(tableContents.ToArray());

            // The field itself is returned, holding parent and attribute rows in creation order,
            // and a later AddRows or RemoveRows call clears it.
            return tableViewModels;
        }

        public void RemoveRows()
        {
            // Remove attribute actions.
            foreach (IViewModelAttributeActionList viewModelAttributeActionList in attributeActionLists)
            {
                InstrumentViewModel.RemoveAttributeActionList(viewModelAttributeActionList);
            }

            Clear();
            tableViewModels.Clear();
            tableContents.Clear();
            attributeActionLists.Clear();

            // Numbering restarts so the next AddRows begins at index 0.
            rowIndex = 0;
        }

        private void AddAttributeRow(IInstrument instrument, TableRowViewModel tableRowViewModel, IDriverAttribute attribute, IViewModelAttribute viewModel)
        {
            // For example, a Tag of "A::B::C" gives the path [A, B, C], and empty segments from
            // leading, trailing or doubled separators are dropped.
            var path = attribute.Tag.Split(new[] { "::" }, StringSplitOptions.RemoveEmptyEntries);
            // Ancestor rows are created first, so they take lower row indexes than this
            // attribute's row.
            CreateParentItems(instrument, path);

            var values = new Dictionary<IDataColumn, object>
            {
                { PathColumn, new PathDataUnsorted(path, "::", rowIndex++) },
                { AttributeColumn, viewModel.CurrentValueAsObject }
            };

            var tableContent = new TableRowContent(tableRowViewModel, this, attribute);
            tableContent.CreateRowContent(values);

            tableContents.Add(tableContent);
        }

        private void AddParentRow(TableRowViewModel tableRowViewModel, string parentPath)
        {
            var path = parentPath.Split(new[] { "::" }, StringSplitOptions.RemoveEmptyEntries);

            var values = new Dictionary<IDataColumn, object>
            {
                { PathColumn, new PathDataUnsorted(path, "::", rowIndex++) }
            };

            // Parent rows carry only a path value and no driver attribute.
            var tableContent = new TableRowContent(tableRowViewModel, this, null);
            tableContent.CreateRowContent(values);

            tableContents.Add(tableContent);
        }

        private void CreateParentItems(IInstrument instrument, string[] path)
        {
            var current = string.Empty;
            // The loop stops before the last element, which is the attribute's own row, so a
            // one-element path creates no parents.
            for (int i = 0; i < path.Count() - 1; i++)
            {
                // For [A, B, C] this builds "::A" and then "::A::B", and the leading separator is
                // dropped again when AddParentRow splits the prefix.
                current += ("::" + path[i]);
                if (!parents.Contains(current))
                {
                    // Each new parent row displays a read-only string attribute built from the
                    // prefix.
                    var viewModel = ((IViewModelAttributeFactory)AttributeFactory.CreateStringAttribute(AttributeAccessBehavior.AlwaysReadOnly, UpdateBehavior.UpdateRequestedChannelsAndSynchronizedAttributes, new HelpSource(), current)).CreateViewModelAttribute(instrument, null);
                    var tableRowViewModel = new TableRowViewModel(viewModel);
                    tableViewModels.Add(tableRowViewModel);

                    AddParentRow(tableRowViewModel, current);

                    parents.Add(current);
                }
            }
        }
    }
}
