// Stand-in for the host application's core framework types (help sources, view-model base,
// resources and commands); plain working bodies only, no behaviour of the real host is recalled.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;

namespace NationalInstruments
{
    /// <summary>
    /// Enumeration helpers that the plug-in calls on lists and arrays.
    /// </summary>
    public static class EnumerableExtensions
    {
        /// <summary>
        /// Runs the action for each item.
        /// </summary>
        public static void ForEach<T>(this IEnumerable<T> items, Action<T> action)
        {
            foreach (var item in items)
            {
                action(item);
            }
        }

        /// <summary>
        /// Adds each item to the collection.
        /// </summary>
        public static void AddRange<T>(this ICollection<T> collection, IEnumerable<T> items)
        {
            foreach (var item in items)
            {
                collection.Add(item);
            }
        }
    }
}

namespace NationalInstruments.Core
{
    /// <summary>
    /// Source of help for an attribute or device.
    /// </summary>
    public interface IHelpSource
    {
        /// <summary>Gets the help domain.</summary>
        string Domain { get; }

        /// <summary>Gets the help identifier.</summary>
        string Identifier { get; }

        /// <summary>Returns a copy.</summary>
        IHelpSource Clone();
    }

    /// <summary>
    /// Access of an attribute.
    /// </summary>
    public enum AttributeAccess
    {
        /// <summary>Can be read and written.</summary>
        ReadWrite,

        /// <summary>Can only be read.</summary>
        ReadOnly,
    }

    /// <summary>
    /// Base of objects that raise property changes.
    /// </summary>
    public class ViewModelBase : INotifyPropertyChanged
    {
        /// <inheritdoc />
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises <see cref="PropertyChanged"/>.
        /// </summary>
        public void NotifyPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    /// <summary>
    /// Logger for usage events.
    /// </summary>
    public interface ICeipLogger
    {
    }

    /// <summary>
    /// Drawing data that can be turned into an image.
    /// </summary>
    public class RenderData
    {
    }

    /// <summary>
    /// A nine-grid drawing read from a resource.
    /// </summary>
    public class NineGridData : RenderData
    {
        /// <summary>Gets or sets the horizontal alignment.</summary>
        public HorizontalAlignment HorizontalAlignment { get; set; }

        /// <summary>Gets or sets the vertical alignment.</summary>
        public VerticalAlignment VerticalAlignment { get; set; }

        /// <summary>
        /// Reads the nine-grid drawing at the resource address.
        /// </summary>
        public static NineGridData FromUri(Uri uri)
        {
            return uri == null ? null : new NineGridData();
        }
    }

    /// <summary>
    /// Turns drawings into images.
    /// </summary>
    public static class RenderDataExtensions
    {
        /// <summary>
        /// Draws the nine-grid data at the given size.
        /// </summary>
        public static ImageSource NineGridToImage(this RenderData data, Size size)
        {
            var group = new DrawingGroup();
            group.Children.Add(new GeometryDrawing(Brushes.Transparent, null, new RectangleGeometry(new Rect(size))));
            return new DrawingImage(group);
        }
    }

    /// <summary>
    /// A command that a tool bar or menu shows.
    /// </summary>
    public interface ICommandEx
    {
        /// <summary>Gets or sets the label.</summary>
        string LabelTitle { get; set; }
    }

}
