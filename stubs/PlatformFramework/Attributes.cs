// Stand-in for the host framework's attribute model: values, access, change tracking, and driver
// attributes that configure and query through delegates their creator gives.
using System;
using System.Collections.Generic;
using System.Linq;
using NationalInstruments.Controls;
using NationalInstruments.Core;

namespace NationalInstruments.InstrumentFramework
{
    /// <summary>How the access of an attribute may change.</summary>
    public enum AttributeAccessBehavior
    {
        /// <summary>Read-write unless marked read-only.</summary>
        AlwaysReadWrite,

        /// <summary>Always read-only.</summary>
        AlwaysReadOnly,
    }

    /// <summary>How a change reaches the hardware.</summary>
    public enum UpdateBehavior
    {
        /// <summary>No hardware update.</summary>
        DoNothing,

        /// <summary>Configured at once, apart from the other changes.</summary>
        Immediate,

        /// <summary>Configured once with the other changes.</summary>
        SingleConfigOnly,

        /// <summary>Changed attributes are configured.</summary>
        RespectHardwareProperty,

        /// <summary>Changed attributes of the requested channels are configured.</summary>
        UpdateRequestedChannelsAndSynchronizedAttributes,

        /// <summary>Changed attributes are configured, then every attribute is queried.</summary>
        UpdateAll,
    }

    /// <summary>Units of a numeric attribute.</summary>
    public enum Units
    {
        /// <summary>No units.</summary>
        None,
    }

    /// <summary>Units description.</summary>
    public interface IUnits
    {
    }

    /// <summary>Creates units.</summary>
    public static class UnitsFactory
    {
        /// <summary>Creates units for an integer attribute.</summary>
        public static IUnits CreateIntegerUnits(Units units)
        {
            return new IntegerUnits();
        }

        private sealed class IntegerUnits : IUnits
        {
        }
    }

    /// <summary>Display information for an enumeration value.</summary>
    public class EnumValueInformation
    {
        /// <summary>Gets or sets the displayed text.</summary>
        public string ValueAsString { get; set; }

        /// <summary>Gets or sets a value indicating whether the value can be chosen.</summary>
        public bool Enabled { get; set; }

        /// <summary>Gets or sets the icon.</summary>
        public object Icon { get; set; }

        /// <summary>Gets or sets the group.</summary>
        public int Group { get; set; }
    }

    /// <summary>A configurable value.</summary>
    public interface IAttribute
    {
        /// <summary>Gets the current access.</summary>
        AttributeAccess Access { get; }

        /// <summary>Gets how a change reaches the hardware.</summary>
        UpdateBehavior UpdateBehavior { get; }

        /// <summary>Gets the help source.</summary>
        IHelpSource HelpSource { get; }

        /// <summary>Gets or sets the tag.</summary>
        string Tag { get; set; }

        /// <summary>Gets or sets the value; a set converts to <see cref="ValueType"/> and checks it.</summary>
        object CurrentValueAsObject { get; set; }

        /// <summary>Gets the type of the value.</summary>
        Type ValueType { get; }

        /// <summary>Gets a value indicating whether the attribute changed since the last update.</summary>
        bool IsDirty { get; }

        /// <summary>Makes the attribute read-only.</summary>
        void MarkReadOnly();

        /// <summary>Restores the access its behavior gives.</summary>
        void UpdateReadWriteAccess();

        /// <summary>Reports a change, even at the same value.</summary>
        void MarkDirty();

        /// <summary>Forgets the change.</summary>
        void ClearDirty();
    }

    /// <summary>A configurable value of a type.</summary>
    public interface IAttribute<T> : IAttribute
    {
        /// <summary>Gets or sets the value.</summary>
        T CurrentValue { get; set; }
    }

    /// <summary>An integer attribute.</summary>
    public interface IIntegerAttribute : IAttribute<long>
    {
        /// <summary>Returns an independent copy.</summary>
        IIntegerAttribute Duplicate();
    }

    /// <summary>A string attribute.</summary>
    public interface IStringAttribute : IAttribute<string>
    {
    }

    /// <summary>An enumeration attribute.</summary>
    public interface IEnumAttribute<T> : IAttribute<T>
    {
        /// <summary>Gets the displayed text of the current value.</summary>
        string CurrentValueAsString { get; }

        /// <summary>Gets the values with their display information.</summary>
        IEnumerable<KeyValuePair<T, EnumValueInformation>> SupportedEnumValueInformationPairs { get; }

        /// <summary>Replaces the values and sets the current value.</summary>
        void UpdateSupportedEnumValueInformationPairsAndValue(IEnumerable<KeyValuePair<T, EnumValueInformation>> pairs, T value);

        /// <summary>Returns an independent copy.</summary>
        IEnumAttribute<T> Duplicate();

        /// <summary>Creates the view-model attribute that a selector shows.</summary>
        IEnumViewModelAttribute CreateEnumViewModelAttribute(IInstrument instrument, IChannel channel, string label, EnumControlType controlType, IEnumViewModelAttributeStrategy strategy);
    }

    /// <summary>An attribute the driver configures and queries.</summary>
    public interface IDriverAttribute : IAttribute
    {
        /// <summary>Writes the value to the driver.</summary>
        void Configure(IDriverOperations driverOperations, object context);

        /// <summary>Reads the value from the driver.</summary>
        void Query(IDriverOperations driverOperations, object context);

        /// <summary>Returns an independent copy.</summary>
        IDriverAttribute Duplicate();
    }

    /// <summary>Creates attributes.</summary>
    public static class AttributeFactory
    {
        /// <summary>Creates an integer attribute.</summary>
        public static IIntegerAttribute CreateIntegerAttribute(AttributeAccessBehavior accessBehavior, UpdateBehavior updateBehavior, IHelpSource helpSource, IUnits units, long minimum, long maximum, long value)
        {
            return new IntegerAttribute(accessBehavior, updateBehavior, helpSource, minimum, maximum, value);
        }

        /// <summary>Creates a string attribute.</summary>
        public static IStringAttribute CreateStringAttribute(AttributeAccessBehavior accessBehavior, UpdateBehavior updateBehavior, IHelpSource helpSource, string value)
        {
            return new StringAttribute(accessBehavior, updateBehavior, helpSource, value);
        }

        /// <summary>Creates a driver attribute of a plain type (integer or floating).</summary>
        public static IDriverAttribute CreateDriverAttribute<T>(AttributeAccessBehavior accessBehavior, UpdateBehavior updateBehavior, IHelpSource helpSource, string tag, T value, Action<IDriverOperations, T> configure, Func<IDriverOperations, T> query)
        {
            return new DriverAttribute<T>(accessBehavior, updateBehavior, helpSource, value) { Tag = tag, ConfigureAction = configure, QueryFunction = query };
        }

        /// <summary>Creates an enumeration driver attribute over string values.</summary>
        public static IDriverAttribute CreateEnumDriverAttribute(AttributeAccessBehavior accessBehavior, UpdateBehavior updateBehavior, IHelpSource helpSource, string tag, IEnumerable<string> values, string value, Action<IDriverOperations, string> configure, Func<IDriverOperations, string> query)
        {
            var attribute = new EnumDriverAttribute<string>(accessBehavior, updateBehavior, helpSource, value, null) { Tag = tag, ConfigureAction = configure, QueryFunction = query };
            attribute.UpdateSupportedEnumValueInformationPairsAndValue(values.Select(v => new KeyValuePair<string, EnumValueInformation>(v, new EnumValueInformation { ValueAsString = v, Enabled = true })), value);
            attribute.ClearDirty();
            return attribute;
        }
    }

    /// <summary>
    /// The attribute itself: value, access, change flag, and the driver delegates when it has them.
    /// </summary>
    public class Attribute<T> : IAttribute<T>, IViewModelAttributeFactory
    {
        private readonly AttributeAccessBehavior accessBehavior;
        private bool readOnly;
        private T currentValue;

        /// <summary>Initializes a new instance of the <see cref="Attribute{T}"/> class.</summary>
        public Attribute(AttributeAccessBehavior accessBehavior, UpdateBehavior updateBehavior, IHelpSource helpSource, T value)
        {
            this.accessBehavior = accessBehavior;
            UpdateBehavior = updateBehavior;
            HelpSource = helpSource;
            currentValue = value;
        }

        /// <inheritdoc />
        public AttributeAccess Access => accessBehavior == AttributeAccessBehavior.AlwaysReadOnly || readOnly ? AttributeAccess.ReadOnly : AttributeAccess.ReadWrite;

        /// <inheritdoc />
        public UpdateBehavior UpdateBehavior { get; }

        /// <inheritdoc />
        public IHelpSource HelpSource { get; }

        /// <inheritdoc />
        public string Tag { get; set; }

        /// <inheritdoc />
        public bool IsDirty { get; private set; }

        /// <inheritdoc />
        public Type ValueType => typeof(T);

        /// <inheritdoc />
        public T CurrentValue
        {
            get => currentValue;
            set
            {
                if (!EqualityComparer<T>.Default.Equals(currentValue, value))
                {
                    currentValue = value;
                    IsDirty = true;
                }
            }
        }

        /// <inheritdoc />
        public object CurrentValueAsObject
        {
            get => CurrentValue;
            set
            {
                var converted = (T)Convert.ChangeType(value, typeof(T), System.Globalization.CultureInfo.InvariantCulture);
                CheckValue(converted);
                CurrentValue = converted;
            }
        }

        /// <summary>Gets or sets what writes the value to the driver.</summary>
        internal Action<IDriverOperations, T> ConfigureAction { get; set; }

        /// <summary>Gets or sets what reads the value from the driver.</summary>
        internal Func<IDriverOperations, T> QueryFunction { get; set; }

        /// <inheritdoc />
        public void MarkReadOnly() => readOnly = true;

        /// <inheritdoc />
        public void UpdateReadWriteAccess() => readOnly = false;

        /// <inheritdoc />
        public void MarkDirty() => IsDirty = true;

        /// <inheritdoc />
        public void ClearDirty() => IsDirty = false;

        /// <summary>Writes the value to the driver.</summary>
        public void Configure(IDriverOperations driverOperations, object context) => ConfigureAction?.Invoke(driverOperations, CurrentValue);

        /// <summary>Reads the value from the driver.</summary>
        public void Query(IDriverOperations driverOperations, object context)
        {
            if (QueryFunction != null)
            {
                CurrentValue = QueryFunction(driverOperations);
            }
        }

        /// <inheritdoc />
        public virtual IViewModelAttribute CreateViewModelAttribute(IInstrument instrument, IChannel channel)
        {
            return new ViewModelAttribute(this, instrument, null);
        }

        /// <summary>Throws when the value is not one the attribute takes.</summary>
        protected virtual void CheckValue(T value)
        {
        }

        /// <summary>Returns a copy whose value changes independently.</summary>
        protected Attribute<T> Copy() => (Attribute<T>)MemberwiseClone();
    }

    /// <summary>An integer attribute with limits.</summary>
    public class IntegerAttribute : Attribute<long>, IIntegerAttribute
    {
        private readonly long minimum;
        private readonly long maximum;

        /// <summary>Initializes a new instance of the <see cref="IntegerAttribute"/> class.</summary>
        public IntegerAttribute(AttributeAccessBehavior accessBehavior, UpdateBehavior updateBehavior, IHelpSource helpSource, long minimum, long maximum, long value)
            : base(accessBehavior, updateBehavior, helpSource, value)
        {
            this.minimum = minimum;
            this.maximum = maximum;
        }

        /// <inheritdoc />
        public IIntegerAttribute Duplicate() => (IIntegerAttribute)Copy();

        /// <inheritdoc />
        protected override void CheckValue(long value)
        {
            if (value < minimum || value > maximum)
            {
                throw new ArgumentOutOfRangeException(nameof(value), value, "The value is out of range.");
            }
        }
    }

    /// <summary>A string attribute.</summary>
    public class StringAttribute : Attribute<string>, IStringAttribute
    {
        /// <summary>Initializes a new instance of the <see cref="StringAttribute"/> class.</summary>
        public StringAttribute(AttributeAccessBehavior accessBehavior, UpdateBehavior updateBehavior, IHelpSource helpSource, string value)
            : base(accessBehavior, updateBehavior, helpSource, value)
        {
        }
    }

    /// <summary>A driver attribute of a plain type.</summary>
    public class DriverAttribute<T> : Attribute<T>, IDriverAttribute
    {
        /// <summary>Initializes a new instance of the <see cref="DriverAttribute{T}"/> class.</summary>
        public DriverAttribute(AttributeAccessBehavior accessBehavior, UpdateBehavior updateBehavior, IHelpSource helpSource, T value)
            : base(accessBehavior, updateBehavior, helpSource, value)
        {
        }

        /// <inheritdoc />
        public IDriverAttribute Duplicate() => (IDriverAttribute)Copy();
    }

    /// <summary>Values of an enumeration attribute, whatever their type.</summary>
    internal interface IEnumEntries
    {
        IEnumerable<KeyValuePair<object, EnumValueInformation>> Entries { get; }

        string CurrentValueAsString { get; }
    }

    /// <summary>
    /// An enumeration attribute; when it has an information source, each value's display
    /// information is recomputed from it whenever the values are replaced.
    /// </summary>
    public class EnumAttribute<T> : Attribute<T>, IEnumAttribute<T>, IEnumEntries
    {
        private readonly Func<T, EnumValueInformation> informationSource;
        private List<KeyValuePair<T, EnumValueInformation>> pairs = new List<KeyValuePair<T, EnumValueInformation>>();

        /// <summary>Initializes a new instance of the <see cref="EnumAttribute{T}"/> class.</summary>
        public EnumAttribute(AttributeAccessBehavior accessBehavior, UpdateBehavior updateBehavior, IHelpSource helpSource, T value, Func<T, EnumValueInformation> informationSource)
            : base(accessBehavior, updateBehavior, helpSource, value)
        {
            this.informationSource = informationSource;
        }

        /// <inheritdoc />
        public IEnumerable<KeyValuePair<T, EnumValueInformation>> SupportedEnumValueInformationPairs => pairs;

        /// <inheritdoc />
        public string CurrentValueAsString =>
            pairs.Where(pair => EqualityComparer<T>.Default.Equals(pair.Key, CurrentValue)).Select(pair => pair.Value.ValueAsString).FirstOrDefault() ?? CurrentValue?.ToString();

        IEnumerable<KeyValuePair<object, EnumValueInformation>> IEnumEntries.Entries => pairs.Select(pair => new KeyValuePair<object, EnumValueInformation>(pair.Key, pair.Value));

        /// <inheritdoc />
        public void UpdateSupportedEnumValueInformationPairsAndValue(IEnumerable<KeyValuePair<T, EnumValueInformation>> pairs, T value)
        {
            var newPairs = pairs.Select(pair => new KeyValuePair<T, EnumValueInformation>(pair.Key, informationSource != null ? informationSource(pair.Key) : pair.Value)).ToList();
            var changed = newPairs.Count != this.pairs.Count || newPairs.Zip(this.pairs, (a, b) =>
                EqualityComparer<T>.Default.Equals(a.Key, b.Key) && a.Value.ValueAsString == b.Value.ValueAsString && a.Value.Enabled == b.Value.Enabled).Contains(false);
            this.pairs = newPairs;
            CurrentValue = value;
            if (changed)
            {
                MarkDirty();
            }
        }

        /// <inheritdoc />
        public IEnumAttribute<T> Duplicate() => (IEnumAttribute<T>)Copy();

        /// <inheritdoc />
        public IEnumViewModelAttribute CreateEnumViewModelAttribute(IInstrument instrument, IChannel channel, string label, EnumControlType controlType, IEnumViewModelAttributeStrategy strategy)
        {
            return new EnumViewModelAttribute(this, instrument, strategy);
        }

        /// <inheritdoc />
        public override IViewModelAttribute CreateViewModelAttribute(IInstrument instrument, IChannel channel)
        {
            return new EnumViewModelAttribute(this, instrument, null);
        }

        /// <inheritdoc />
        protected override void CheckValue(T value)
        {
            if (!pairs.Any(pair => pair.Value.Enabled && EqualityComparer<T>.Default.Equals(pair.Key, value)))
            {
                throw new ArgumentException("'" + value + "' is not one of the values.", nameof(value));
            }
        }
    }

    /// <summary>An enumeration driver attribute.</summary>
    public class EnumDriverAttribute<T> : EnumAttribute<T>, IDriverAttribute
    {
        /// <summary>Initializes a new instance of the <see cref="EnumDriverAttribute{T}"/> class.</summary>
        public EnumDriverAttribute(AttributeAccessBehavior accessBehavior, UpdateBehavior updateBehavior, IHelpSource helpSource, T value, Func<T, EnumValueInformation> informationSource)
            : base(accessBehavior, updateBehavior, helpSource, value, informationSource)
        {
        }

        /// <inheritdoc />
        IDriverAttribute IDriverAttribute.Duplicate() => (IDriverAttribute)Copy();
    }
}
