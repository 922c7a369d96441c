// Stand-in for the host shell's commands, menus and tool bars (WPF-facing): plain bodies that
// store, forward and raise.
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Media;
using NationalInstruments.Composition;
using NationalInstruments.Controls.Shell;
using NationalInstruments.Core;

namespace NationalInstruments.Controls
{
    /// <summary>How an enumeration is shown.</summary>
    public enum EnumControlType
    {
        /// <summary>A combo box.</summary>
        Combo,
    }
}

namespace NationalInstruments.Controls.Shell
{
    /// <summary>
    /// The parameter a command runs with.
    /// </summary>
    public interface ICommandParameter
    {
    }

    /// <summary>A command parameter for checkable buttons.</summary>
    public class CheckableCommandParameter : ICommandParameter
    {
        /// <summary>Gets or sets a value indicating whether the button is checked.</summary>
        public bool IsChecked { get; set; }
    }
}

namespace NationalInstruments.Shell
{
    /// <summary>The site of a document being edited.</summary>
    public class DocumentEditSite
    {
    }

    /// <summary>Where commands are presented; groups nest.</summary>
    public interface ICommandPresentationContext
    {
        /// <summary>Adds an item.</summary>
        void Add(object item);

        /// <summary>Opens a group; disposing closes it.</summary>
        IDisposable AddGroup(ICommandEx group);
    }

    /// <summary>Creates the commands of a document's tool bar and menus.</summary>
    public interface ICommandContentFactory
    {
        /// <summary>Creates the tool bar commands.</summary>
        void CreateCommandContent(ICommandPresentationContext context, Document document);

        /// <summary>Creates the menu commands.</summary>
        void CreateMenuItemCommandContent(ICommandPresentationContext context, Document document);
    }

    /// <summary>A command run by delegates.</summary>
    public class ShellRelayCommand : ICommandEx
    {
        private readonly Handler execute;

        /// <summary>Initializes a new instance of the <see cref="ShellRelayCommand"/> class.</summary>
        public ShellRelayCommand(Handler execute)
            : this(execute, null)
        {
        }

        /// <summary>Initializes a new instance of the <see cref="ShellRelayCommand"/> class.</summary>
        public ShellRelayCommand(Handler execute, CanExecuteHandler canExecute)
        {
            this.execute = execute;
        }

        /// <summary>Runs the command.</summary>
        public delegate void Handler(ICommandParameter parameter, ICompositionHost host, DocumentEditSite site);

        /// <summary>Returns whether the command can run.</summary>
        public delegate bool CanExecuteHandler(ICommandParameter parameter, ICompositionHost host, DocumentEditSite site);

        /// <summary>Gets or sets the unique identifier.</summary>
        public string UniqueId { get; set; }

        /// <inheritdoc />
        public string LabelTitle { get; set; }

        /// <summary>Gets or sets the kind of control.</summary>
        public string UIType { get; set; }

        /// <summary>Gets or sets the small image.</summary>
        public ImageSource SmallImageSource { get; set; }

        /// <summary>Runs the command.</summary>
        public void Execute(ICommandParameter parameter, ICompositionHost host, DocumentEditSite site) => execute(parameter, host, site);
    }

    /// <summary>A command placed in a menu or tool bar.</summary>
    public class ShellCommandInstance : ICommandEx
    {
        /// <summary>Initializes a new instance of the <see cref="ShellCommandInstance"/> class.</summary>
        public ShellCommandInstance(ICommandEx command)
        {
        }

        /// <summary>Gets or sets the unique identifier.</summary>
        public string UniqueId { get; set; }

        /// <inheritdoc />
        public string LabelTitle { get; set; }

        /// <summary>Gets or sets the order weight.</summary>
        public double Weight { get; set; }

        /// <summary>Gets or sets the parent menu.</summary>
        public ICommandEx MenuParent { get; set; }
    }

    /// <summary>Commands of the main menu.</summary>
    public static class MenuPathCommands
    {
        /// <summary>Gets the File menu.</summary>
        public static ICommandEx FileMenu { get; } = new ShellRelayCommand((p, h, s) => { }) { UniqueId = "FileMenu", LabelTitle = "File" };
    }

    /// <summary>Helpers for command content.</summary>
    public static class CommandHelpers
    {
        /// <summary>Gets the separator item.</summary>
        public static object SeparatorItem { get; } = new object();
    }

    /// <summary>Opens the shell's command areas.</summary>
    public static class ShellCommands
    {
        private static readonly ICommandEx DocumentToolBar = new ShellRelayCommand((p, h, s) => { }) { UniqueId = "DocumentToolBar" };
        private static readonly ICommandEx Menu = new ShellRelayCommand((p, h, s) => { }) { UniqueId = "Menu" };

        /// <summary>Opens the document tool bar content.</summary>
        public static IDisposable AddDocumentToolBarContent(ICommandPresentationContext context) => context.AddGroup(DocumentToolBar);

        /// <summary>Opens the menu content.</summary>
        public static IDisposable AddMenuContent(ICommandPresentationContext context) => context.AddGroup(Menu);
    }

    /// <summary>The shell's tool bar.</summary>
    public class ShellToolBar : ItemsControl
    {
        /// <summary>Gets the left group of a tool bar.</summary>
        public static ICommandEx LeftGroupCommand { get; } = new ShellRelayCommand((p, h, s) => { }) { UniqueId = "LeftGroup" };
    }
}
