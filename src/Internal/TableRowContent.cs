using System;
using System.Collections.Generic;
using System.Linq;
using NationalInstruments.Controls.Tables.Model;
using NationalInstruments.Core;
using NationalInstruments.InstrumentFramework.Document.Design;

namespace NationalInstruments.InstrumentFramework.Camera.Internal
{
    /// <summary>
    /// Encapsulates the table content for an attribute and value.
    /// </summary>
    internal partial class TableRowContent : NationalInstruments.Core.ViewModelBase, IRowContent
    {
        /// <summary>
        /// Holds the cell values shown in the table, keyed by column. Only columns added through
        /// CreateRowContent appear here, so IsSet and GetValue treat any other column as unset.
        /// </summary>
        private Dictionary<IDataColumn, object> values;

        /// <summary>
        /// Maps a column back to the view model attribute that owns it. SetValue, AvailableValues
        /// and RefreshAttributeValue all look up through this map, and only the attribute column is
        /// ever added.
        /// </summary>
        private readonly Dictionary<IDataColumn, IViewModelAttribute> instrumentAttributeForDataColumn
            = new Dictionary<IDataColumn, IViewModelAttribute>();

        public TableRowContent(ITableRowViewModel tableRowViewModel, TableDataSource dataSource,
            IDriverAttribute? attribute)
        {
            this.values = new Dictionary<IDataColumn, object>();
            this.ViewModelAttributes = new List<IViewModelAttribute>();
            this.CameraAttribute = attribute;
            // Group attributes get no column mapping, so a group row never reports enumerated
            // choices and never accepts edits.
            CreateAndSetRowContent(tableRowViewModel.ViewModelAttribute, dataSource.AttributeColumn);
        }

        /// <summary>
        /// The table values.
        /// </summary>
        public IReadOnlyDictionary<IDataColumn, object?> Values
            => this.values;

        /// <summary>
        /// Attribute action list.
        /// </summary>
        public IViewModelAttributeActionList? ViewModelAttributeActionList { get; set; }

        /// <inheritdoc/>
        public bool IsLocked { get; set; }

        /// <summary>
        /// The row content messages.
        /// </summary>
        public IEnumerable<IMessage<IRowContent>> Messages
        {
            get { return Enumerable.Empty<Message<IRowContent>>(); }
        }

        /// <summary>
        /// List of the view model attributes.
        /// </summary>
        public List<IViewModelAttribute> ViewModelAttributes { get; }

        /// <summary>
        /// The camera attribute.
        /// </summary>
        public IDriverAttribute? CameraAttribute { get; }

        public void CreateRowContent(IEnumerable<KeyValuePair<IDataColumn, object?>> values)
        {
            foreach (var item in values)
            {
                // Existing keys are overwritten rather than added, so calling this again with the
                // same column replaces the value instead of throwing.
                this.values[item.Key] = item.Value;
            }
        }

        /// <summary>
        /// Gets the names of the available values for a data column.
        /// </summary>
        /// <param name="column">The <see cref="IDataColumn"/> for which to get the available names.</param>
        /// <returns>The available names.</returns>
        public IEnumerable<object> AvailableValues(IDataColumn column)
        {
            if (!this.instrumentAttributeForDataColumn.TryGetValue(column, out IViewModelAttribute viewModelAttribute))
            {
                return Enumerable.Empty<string>();
            }

            var enumViewModelAttribute = (viewModelAttribute as IEnumViewModelAttribute);
            // Only enabled enum entries are offered as choices. Non-enum attributes and unmapped
            // columns both give an empty sequence.
            return enumViewModelAttribute is not null ? enumViewModelAttribute.SupportedValuesAndInformation.Where(pair => pair.Enabled).Select(pair => pair.ValueAsString) : Enumerable.Empty<string>();
        }

        /// <summary>
        /// Sets a new value.
        /// </summary>
        /// <param name="column">The <see cref="IDataColumn"/> for which the value is to set.</param>
        /// <param name="newValue">The new value.</param>
        /// <returns>Whether the value was set successfully or not.</returns>
        public bool SetValue(IDataColumn column, object newValue)
        {
            // CameraAttribute is dereferenced without a null check, so this must only be called
            // for rows that have a driver attribute.
            if (this.CameraAttribute!.Access == AttributeAccess.ReadOnly || !IsSet(column))
            {
                return false;
            }

            var viewModelAttribute = this.instrumentAttributeForDataColumn[column];
            // IConvertible values are converted to the attribute's ValueType first; for example,
            // the string "12" becomes 12 for an integer attribute. A value that does not convert
            // is refused. Values that are not IConvertible are assigned unchanged.
            object value;
            try
            {
                value = newValue is IConvertible ? Convert.ChangeType(newValue, viewModelAttribute.ValueType) : newValue;
            }
            catch (Exception exception) when (exception is FormatException || exception is InvalidCastException || exception is OverflowException)
            {
                return false;
            }

            viewModelAttribute.CurrentValueAsObject = value;
            // Only the attribute is written here. The cell value is updated later, when the
            // attribute's action list calls RefreshAttributeValue.
            return true;
        }

        /// <summary>
        /// Gets the value.
        /// </summary>
        /// <param name="column">The <see cref="IDataColumn"/> for which to get the value.</param>
        /// <returns>The value.</returns>
        public object? GetValue(IDataColumn column)
        {
            if (!this.values.ContainsKey(column))
            {
                return null;
            }

            object value = this.values[column];
            var doubleValue = value as ITableDataNumericValue<double>;
            var longValue = value as ITableDataNumericValue<long>;
            if (doubleValue is not null)
            {
                // Numeric values are returned wrapped in a new object on every call, so callers
                // never get the stored instance.
                return new TableDataMockNumericValue<double>(doubleValue);
            }
            else if (longValue is not null)
            {
                return new TableDataMockNumericValue<long>(longValue);
            }

            return value;
        }

        /// <summary>
        /// Whether the value is set or not.
        /// </summary>
        /// <param name="column">The <see cref="IDataColumn"/> for which to test a value.</param>
        /// <returns>Whether the value is set or not.</returns>
        public bool IsSet(IDataColumn column)
        {
            return Values.ContainsKey(column);
        }

        /// <summary>
        /// Whether the value can be edited or not.
        /// </summary>
        /// <param name="column">The <see cref="IDataColumn"/> for which to check is the value is editable.</param>
        /// <returns>Whether the value is editable or not.</returns>
        public bool IsEditable(IDataColumn column)
        {
            // The column is not consulted. Every column of a writable row counts as editable, and
            // a row without a driver attribute never does.
            return this.CameraAttribute is not null && this.CameraAttribute.Access != AttributeAccess.ReadOnly;
        }

        /// <summary>
        /// Refresh the attribute's value and notify UI of any change.
        /// </summary>
        /// <param name="attribute">The attribute whose <see cref="IViewModelAttribute.CurrentValue"/> will be refreshed.</param>
        public void RefreshAttributeValue(IViewModelAttribute attribute)
        {
            if (!attribute.Available)
            {
                return;
            }

            // If no column maps to this attribute, the key is the default (null). SetValueInternal
            // would then index the dictionary with null.
            var column = this.instrumentAttributeForDataColumn.FirstOrDefault(x => x.Value == attribute).Key;
            SetValueInternal(column, attribute.CurrentValueAsObject);
        }

        private void SetValueInternal(IDataColumn column, object newValue)
        {
            // This compares references, so a boxed number with the same value still counts as
            // changed and is stored again.
            if (this.values[column] != newValue)
            {
                this.values[column] = newValue;
            }
        }

        /// <summary>
        /// Creates and sets the row content.
        /// </summary>
        /// <param name="viewModelAttribute">View model for the attribute.</param>
        private List<IDataColumn> CreateAndSetRowContent(IViewModelAttribute viewModelAttribute, TableDataColumn column)
        {
            // The returned list is always empty; the constructor ignores the result.
            var values = new List<IDataColumn>();
            var group = viewModelAttribute as IGroupViewModelAttribute;
            if (group is null)
            {
                this.instrumentAttributeForDataColumn.Add(column, viewModelAttribute);
                this.ViewModelAttributes.Add(viewModelAttribute);
            }

            return values;
        }
    }
}
