/*
 * Keeps the rows of the camera attribute table and gives each row an action list, registered with
 * the instrument view model, so attribute changes refresh that row. The lists are unregistered
 * when rows are cleared. Selection pushes the selected row's name and help into the instrument
 * view model, and the toolbar's filter text becomes a case-insensitive match over row values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using NationalInstruments.Controls.Tables.Model;
using NationalInstruments.Controls.Tables.ViewModel;
using NationalInstruments.InstrumentFramework.Document.Design;

namespace NationalInstruments.InstrumentFramework.Camera.Internal
{
    /// <summary>
    /// View model for camera tab.
    /// </summary>
    internal class TableViewModel : ContentSctViewModel
    {
        /// <summary>
        /// Every row passed to RowsAdded, kept so that OnRowsCleared can find their action lists;
        /// it is emptied only there.
        /// </summary>
        private readonly IList<IRowContent> rows = new List<IRowContent>();

        public TableViewModel(TableDataSource contentDataSource) : base(contentDataSource)
        {
            FrozenColumnCount = 0;
        }

        public IInstrumentViewModel InstrumentViewModel
        {
            get { return this.TableDataSource.InstrumentViewModel; }
        }

        public TableViewModel ChannelDataViewModel
        {
            get { return this; }
        }

        public TableDataSource TableDataSource
                        => (TableDataSource)this.DataSource;

        /// <summary>
        /// Base handling runs first; each added row must be a TableRowContent, because the cast in
        /// the lambda throws for any other IRowContent.
        /// </summary>
        public override void RowsAdded(IRowContent[] addedRows, int[] indices)
        {
            base.RowsAdded(addedRows, indices);
            this.rows.AddRange(addedRows);
            addedRows.ForEach(r => this.AddAttributeActionList((TableRowContent)r));
        }

        /// <inheritdoc />
        public override void OnSelectionChanged(IEnumerable<DataRowRange> oldSelection, IEnumerable<DataRowRange> newSelection)
        {
            base.OnSelectionChanged(oldSelection, newSelection);

            var instrumentViewModel = (InstrumentViewModel)this.TableDataSource.InstrumentViewModel;

            if (!newSelection.Any())
            {
                instrumentViewModel.HelpText = string.Empty;
                instrumentViewModel.HelpTextTitle = string.Empty;
                return;
            }

            // Only the first index the selection yields is used, so a multi-row selection shows
            // help for one row.
            var row = newSelection.Indices().FirstOrDefault();
            var rowcontent = (TableRowContent)TableDataSource.TableRowsContent[row];
            var attName = rowcontent.GetValue(TableDataSource.PathColumn);
            // The path is split on "::" with empty parts dropped, and its last part becomes the
            // title, so "Acquisition::Exposure::Time" gives "Time".
            var pathParts = attName.ToString()?.Split(new[] { "::" }, StringSplitOptions.RemoveEmptyEntries);
            instrumentViewModel.HelpTextTitle = pathParts[pathParts.Length - 1];

            // A row without a camera attribute gets empty help; otherwise a DynamicHelpSource
            // supplies its text, and any other help source supplies its identifier.
            if (rowcontent.CameraAttribute is null)
            {
                instrumentViewModel.HelpText = string.Empty;
            }
            else if (rowcontent.CameraAttribute.HelpSource is DynamicHelpSource)
            {
                instrumentViewModel.HelpText = ((DynamicHelpSource)rowcontent.CameraAttribute.HelpSource).HelpText;
            }
            else
            {
                instrumentViewModel.HelpText = rowcontent.CameraAttribute.HelpSource.Identifier;
            }

        }

        internal void FilterByValue(string valueText)
        {
            // Any current selection is cleared, by selecting no channels, before the filters are
            // rebuilt.
            if (this.SelectedRowCount > 0)
            {
                this.InstrumentViewModel.SelectChannels(Enumerable.Empty<IChannelViewModel>());
            }

            this.ClearFilters();

            // A null text adds no filter, so every row shows. Otherwise a row passes when any
            // non-null value's ToString contains the text, ignoring case: "exp" matches
            // "Exposure". An empty text matches any row with a non-null value.
            if (valueText is not null)
            {
                this.AddFilterDescription(new FilterDescription(o =>
                                                    o is IRowContent rc
                                                    && (rc.Values.Values.Any(value => value is not null && value.ToString().ToUpperInvariant().Contains(valueText.ToUpperInvariant()))),
                                                    null));
            }

            this.Filter();
        }

        /// <summary>
        /// Handler given to the toolbar's filter controls; only the full text is used and the
        /// individual changes are ignored.
        /// </summary>
        internal void OnFilterTextChanged(string filterText, ICollection<TextChange> changes)
        {
            FilterByValue(filterText);
        }

        /// <inheritdoc />
        protected override void OnRowsCleared()
        {
            base.OnRowsCleared();
            // Each stored row's action list is removed from the instrument view model; rows
            // without a camera attribute never got one and are skipped.
            foreach (var row in this.rows)
            {
                var rowContent = (TableRowContent)row;
                var actionList = rowContent.ViewModelAttributeActionList;

                if (actionList is not null)
                {
                    this.InstrumentViewModel.RemoveAttributeActionList(actionList);
                }
            }

            this.rows.Clear();
        }

        /// <summary>
        /// Creates a new <see cref="ViewModelAttributeActionList"/> and wires up commands for the
        /// attribute view models.
        /// </summary>
        /// <param name="rowContent">The <see cref="TableRowContent"/> for which the commands are created.</param>
        /// <returns>A new <see cref="ViewModelAttributeActionList"/>.</returns>
        private IViewModelAttributeActionList CreateViewModelAttributeActionList(TableRowContent rowContent)
        {
            var viewModelAttributeActionList = AttributeActionListFactory.CreateViewModelAttributeActionList();

            foreach (var viewModelAttribute in rowContent.ViewModelAttributes)
            {
                IViewModelAttribute localAttribute = viewModelAttribute;
                // Each attribute of the row gets a callback that refreshes this row's cell for
                // that attribute and then notifies the visible groups.
                viewModelAttributeActionList.Add(viewModelAttribute, () => UpdateTableData(rowContent, localAttribute));
            }

            return viewModelAttributeActionList;
        }

        private void AddAttributeActionList(TableRowContent rowContent)
        {
            if (rowContent.CameraAttribute is null)
            {
                return;
            }

            // The list is registered with the instrument view model and also stored on the row,
            // which is where OnRowsCleared finds it to unregister.
            var viewModelAttributeActionList = CreateViewModelAttributeActionList(rowContent);
            this.InstrumentViewModel.AddAttributeActionList(viewModelAttributeActionList);
            rowContent.ViewModelAttributeActionList = viewModelAttributeActionList;
        }

        private void UpdateTableData(TableRowContent row, IViewModelAttribute attribute)
        {
            // The stored cell value is refreshed first, which is skipped when the attribute is
            // unavailable, then a value change is signalled on every visible group's rows.
            row.RefreshAttributeValue(attribute);
            VisibleGroups.ForEach(g => g.Rows.NotifyRowColumnValueChanged(null, null));
        }
    }
}
