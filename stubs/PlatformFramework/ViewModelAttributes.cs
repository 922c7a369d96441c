// Stand-in for the host framework's view-model attributes: what a table row or selector shows and
// edits, and the action lists that tell views of changed attributes.
using System;
using System.Collections.Generic;
using System.Linq;
using NationalInstruments.Core;
using NationalInstruments.InstrumentFramework.Resources;

namespace NationalInstruments.InstrumentFramework
{
    /// <summary>What a view shows and edits of an attribute.</summary>
    public interface IViewModelAttribute
    {
        /// <summary>Gets the attribute.</summary>
        IAttribute Attribute { get; }

        /// <summary>Gets or sets the value; a set goes through the instrument to the hardware.</summary>
        object CurrentValueAsObject { get; set; }

        /// <summary>Gets or sets the displayed value.</summary>
        string CurrentValueAsString { get; set; }

        /// <summary>Gets the type of the value.</summary>
        Type ValueType { get; }

        /// <summary>Gets a value indicating whether the value can be shown.</summary>
        bool Available { get; }
    }

    /// <summary>An enumeration view-model attribute.</summary>
    public interface IEnumViewModelAttribute : IViewModelAttribute
    {
        /// <summary>Gets the display information of each value.</summary>
        IEnumerable<EnumValueInformation> SupportedValuesAndInformation { get; }
    }

    /// <summary>A view-model attribute that groups others.</summary>
    public interface IGroupViewModelAttribute : IViewModelAttribute
    {
    }

    /// <summary>Creates view-model attributes.</summary>
    public interface IViewModelAttributeFactory
    {
        /// <summary>Creates the view-model attribute for the instrument.</summary>
        IViewModelAttribute CreateViewModelAttribute(IInstrument instrument, IChannel channel);
    }

    /// <summary>Gives the action lists a view model registers.</summary>
    public interface IViewModelAttributeActionListProvider
    {
        /// <summary>Creates the action lists.</summary>
        IEnumerable<IViewModelAttributeActionList> CreateViewModelAttributeActionLists();
    }

    /// <summary>Actions run when the attributes behind view-model attributes change.</summary>
    public interface IViewModelAttributeActionList
    {
        /// <summary>Adds an action for a view-model attribute.</summary>
        void Add(IViewModelAttribute attribute, Action action);

        /// <summary>Runs the actions whose attributes changed.</summary>
        void OnChangeAttributes(IEnumerable<IAttribute> attributes);
    }

    /// <summary>Sets a selector's value in its own way.</summary>
    public interface IEnumViewModelAttributeStrategy
    {
        /// <summary>Applies the chosen value.</summary>
        void SetValue(object value);
    }

    /// <summary>Creates action lists.</summary>
    public static class AttributeActionListFactory
    {
        /// <summary>Creates an empty view-model action list.</summary>
        public static IViewModelAttributeActionList CreateViewModelAttributeActionList() => new ViewModelAttributeActionList();

        /// <summary>Creates a model action list that raises property changes.</summary>
        public static IModelAttributeActionList CreateModelAttributeActionList(Action<string> notifyPropertyChanged) => new ModelAttributeActionList(notifyPropertyChanged);

        private sealed class ViewModelAttributeActionList : IViewModelAttributeActionList
        {
            private readonly List<KeyValuePair<IViewModelAttribute, Action>> actions = new List<KeyValuePair<IViewModelAttribute, Action>>();

            public void Add(IViewModelAttribute attribute, Action action) => actions.Add(new KeyValuePair<IViewModelAttribute, Action>(attribute, action));

            public void OnChangeAttributes(IEnumerable<IAttribute> attributes)
            {
                foreach (var action in actions.Where(pair => attributes.Contains(pair.Key.Attribute)).ToList())
                {
                    action.Value();
                }
            }
        }

        private sealed class ModelAttributeActionList : IModelAttributeActionList
        {
            private readonly Action<string> notifyPropertyChanged;

            public ModelAttributeActionList(Action<string> notifyPropertyChanged) => this.notifyPropertyChanged = notifyPropertyChanged;

            public void OnChangeAttributes(IEnumerable<IAttribute> attributes)
            {
                foreach (var attribute in attributes)
                {
                    notifyPropertyChanged(attribute.Tag ?? string.Empty);
                }
            }
        }
    }

    /// <summary>
    /// A view-model attribute: a set of its value runs through the instrument's hardware update,
    /// or through its strategy when it has one.
    /// </summary>
    public class ViewModelAttribute : ViewModelBase, IViewModelAttribute, IViewModelAttributeActionListProvider
    {
        private readonly IInstrument instrument;
        private readonly IEnumViewModelAttributeStrategy strategy;

        /// <summary>Initializes a new instance of the <see cref="ViewModelAttribute"/> class.</summary>
        public ViewModelAttribute(IAttribute attribute, IInstrument instrument, IEnumViewModelAttributeStrategy strategy)
        {
            Attribute = attribute;
            this.instrument = instrument;
            this.strategy = strategy;
        }

        /// <inheritdoc />
        public IAttribute Attribute { get; }

        /// <inheritdoc />
        public Type ValueType => Attribute.ValueType;

        /// <inheritdoc />
        public bool Available => true;

        /// <inheritdoc />
        public object CurrentValueAsObject
        {
            get => Attribute.CurrentValueAsObject;
            set
            {
                if (Attribute.Access == AttributeAccess.ReadOnly)
                {
                    throw new InvalidOperationException("The attribute is read-only.");
                }

                if (strategy != null)
                {
                    strategy.SetValue(value);
                    return;
                }

                instrument.UpdateHardwareWithAction(new UpdateAction(() => Attribute.CurrentValueAsObject = value, UpdateBehavior.RespectHardwareProperty));
            }
        }

        /// <inheritdoc />
        public virtual string CurrentValueAsString
        {
            get => Convert.ToString(Attribute.CurrentValueAsObject, System.Globalization.CultureInfo.InvariantCulture);
            set => CurrentValueAsObject = value;
        }

        /// <inheritdoc />
        public IEnumerable<IViewModelAttributeActionList> CreateViewModelAttributeActionLists()
        {
            var actionList = AttributeActionListFactory.CreateViewModelAttributeActionList();
            actionList.Add(this, () => NotifyPropertyChanged(nameof(CurrentValueAsObject)));
            return new[] { actionList };
        }
    }

    /// <summary>An enumeration view-model attribute; its displayed value selects by display text.</summary>
    public class EnumViewModelAttribute : ViewModelAttribute, IEnumViewModelAttribute
    {
        /// <summary>Initializes a new instance of the <see cref="EnumViewModelAttribute"/> class.</summary>
        public EnumViewModelAttribute(IAttribute attribute, IInstrument instrument, IEnumViewModelAttributeStrategy strategy)
            : base(attribute, instrument, strategy)
        {
        }

        /// <inheritdoc />
        public IEnumerable<EnumValueInformation> SupportedValuesAndInformation => ((IEnumEntries)Attribute).Entries.Select(pair => pair.Value);

        /// <inheritdoc />
        public override string CurrentValueAsString
        {
            get => ((IEnumEntries)Attribute).CurrentValueAsString;
            set
            {
                var entry = ((IEnumEntries)Attribute).Entries.FirstOrDefault(pair => pair.Value.ValueAsString == value);
                if (entry.Value == null)
                {
                    throw new ArgumentException("'" + value + "' is not one of the values.", nameof(value));
                }

                CurrentValueAsObject = entry.Key;
            }
        }
    }
}

namespace NationalInstruments.InstrumentFramework.Internal
{
    /// <summary>
    /// Selects another source by removing the channel whose source this is and creating one for the
    /// new source in its place.
    /// </summary>
    public class EnumViewModelAttributeStrategyForEnumAttributeWithChannelRemoveCreate<T> : IEnumViewModelAttributeStrategy
    {
        private readonly IInstrument instrument;
        private readonly IEnumAttribute<T> attribute;

        /// <summary>Initializes a new instance of the <see cref="EnumViewModelAttributeStrategyForEnumAttributeWithChannelRemoveCreate{T}"/> class.</summary>
        public EnumViewModelAttributeStrategyForEnumAttributeWithChannelRemoveCreate(IInstrument instrument, IEnumAttribute<T> attribute)
        {
            this.instrument = instrument;
            this.attribute = attribute;
        }

        /// <inheritdoc />
        public void SetValue(object value)
        {
            instrument.UpdateHardwareWithAction(new UpdateAction(
                () =>
                {
                    var channel = instrument.Memento.Channels.First(c => ReferenceEquals(c.Source, attribute));
                    instrument.ChannelQueueManager.ReplaceChannel(channel, Convert.ToString(value));
                },
                UpdateBehavior.RespectHardwareProperty));
        }
    }
}
