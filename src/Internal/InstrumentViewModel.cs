using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using Newtonsoft.Json;
using NationalInstruments.Composition;
using NationalInstruments.Controls.Shell;
using NationalInstruments.Core;
using NationalInstruments.InstrumentFramework.Document.Design;
using NationalInstruments.InstrumentFramework.Resources;
using NationalInstruments.InstrumentFramework.Internal;
using NationalInstruments.Shell;
using NationalInstruments.Controls;
using NationalInstruments.Controls.Tables.Model;
using System.Windows.Controls;
using System.Windows;
using Action = System.Action;
using Image = System.Windows.Controls.Image;
using InstrumentCameraResources = NationalInstruments.InstrumentFramework.Camera.Resources.Strings;
using InstrumentCameraImages = NationalInstruments.InstrumentFramework.Camera.Resources.Images;
using NationalInstruments.VisionCommon;

namespace NationalInstruments.InstrumentFramework.Camera.Internal
{
    /// <summary>
    /// Class InstrumentViewModel.
    /// </summary>
    internal sealed class InstrumentViewModel : BaseInstrumentViewModel, ICommandContentFactory
    {
        // A string representing the help text for this attribute.
        private string attributeHelpDescription = string.Empty;

        // The attribute name
        private string attributeName = string.Empty;

        private readonly VisualizationViewModel visualizationViewModel;
        private ImageView imageView;
        private TableView tableView;
        private TableViewModel tableViewModel;

        // The view model attribute for the camera source.
        private IEnumViewModelAttribute sourceViewModelAttribute;

        /// <summary>
        /// Initializes a new instance of the <see cref="InstrumentViewModel" /> class.
        /// </summary>
        /// <param name="instrument">The instrument that the view model is connected to.</param>
        /// <param name="host">The composition host object.</param>
        public InstrumentViewModel(IInstrument instrument, ICompositionHost host)
            : base(instrument, host)
        {
            // The data source needs this view model before the table model is built; Init also
            // resets its row counter.
            var tableDataSource = new TableDataSource();
            tableDataSource.Init(this);
            tableViewModel = new TableViewModel(tableDataSource);
            this.TableView = new TableView((Instrument)instrument, tableViewModel);

            // VisualizationViewModel is given this view model and the memento; InstrumentMemento
            // is cast from Instrument.Memento.
            visualizationViewModel = new VisualizationViewModel(this, this.InstrumentMemento);
        }

        /// <inheritdoc />
        public override IEnumerable<IData> CaptureData => null;

        /// <inheritdoc />
        public override bool CanCapture => false;

        /// <inheritdoc />
        public override bool SupportsCapture => false;


        /// <summary>
        /// Gets the view associated with the instrument view model.
        /// </summary>
        /// <value>
        /// The Image View.
        /// </value>
        public ImageView ImageView
        {
            get
            {
                // Created lazily on first read; CreateVisualizationView swaps in a new ImageView
                // for each view it builds.
                return imageView ??= new ImageView(this);
            }

            set => imageView = value;
        }

        public TableView TableView
        {
            get
            {
                return tableView ??= new TableView((Instrument)Instrument, tableViewModel);
            }

            set
            {
                if (tableView != value)
                {
                    tableView = value;
                }
            }
        }

        public TableViewModel TableViewModel => tableViewModel;

        /// <summary>
        /// Gets or sets the help text for a selected attribute.
        /// </summary>
        /// <value>The help text.</value>
        public string HelpText
        {
            get
            {
                return attributeHelpDescription;
            }

            set
            {
                if (attributeHelpDescription != value)
                {
                    attributeHelpDescription = value;
                    NotifyPropertyChanged(nameof(HelpText));
                }
            }
        }

        public IEnumViewModelAttribute CameraSource
        {
            get { return sourceViewModelAttribute; }
            set
            {
                if (sourceViewModelAttribute != value)
                {
                    sourceViewModelAttribute = value;
                    NotifyPropertyChanged(nameof(CameraSource));
                }
            }
        }

        /// <summary>
        /// Gets or sets the help title name of the attribute.
        /// </summary>
        /// <value>The title.</value>
        public string HelpTextTitle
        {
            get
            {
                return attributeName;
            }

            set
            {
                if (attributeName != value)
                {
                    attributeName = value;
                    NotifyPropertyChanged(nameof(HelpTextTitle));
                }
            }
        }

        #region Convenience Properties

        /// <summary>
        /// Gets the instrument memento, which describes the instrument's configuration
        /// </summary>
        private InstrumentMemento InstrumentMemento => (InstrumentMemento)Instrument.Memento;

        #endregion Convenience Properties

        #region BaseInstrumentViewModel Methods

        /// <summary>
        /// Factory method for a view (UI) that is used to display the instrument's current configuration.
        /// </summary>
        /// <remarks>It is expected that the <see cref="NationalInstruments.InstrumentFramework.Document.Design.BaseInstrumentViewModel" /> will
        /// contain everything needed for the view for it's binding data and commands.</remarks>
        /// <returns>The instrument view.</returns>
        public override IInstrumentView CreateVisualizationView()
        {
            // Each new InstrumentView gets a new ImageView, and UpdateImage and the toolbar
            // commands act on that latest one.
            this.ImageView = new ImageView(this);
            return new InstrumentView(this);
        }

        /// <summary>
        /// Called to perform configuration work after a change for several driver attributes during an update.
        /// </summary>
        /// <param name="instrument">The instrument object.</param>
        /// <param name="attributes">A read-only collection of changed attributes.</param>
        public override void OnChangeAttributes(IInstrument instrument, IReadOnlyCollection<IAttribute> attributes)
        {
            base.OnChangeAttributes(instrument, attributes);

            // Guards SelectedChannel, which calls First() and would throw when there are no
            // channels.
            if (!InstrumentMemento.Channels.Any())
            {
                return;
            }

            Channel channel = InstrumentMemento.SelectedChannel;

            // A change of source rebuilds the camera combo box and, when the channel asks for it,
            // the attribute table.
            if (attributes.Contains(channel.Source))
            {
                OnCameraChange();
            }

            if (attributes.Contains(channel.ImagePtr))
            {
                UpdateImage((IntPtr)channel.ImagePtr.CurrentValue);
            }
        }

        /// <summary>
        /// Creates the command content for the document.
        /// </summary>
        /// <param name="context">The command presentation context used to creat the commands in.</param>
        /// <param name="document">The document that contains this instrument.</param>
        public void CreateCommandContent(ICommandPresentationContext context, Shell.Document document)
        {
            // Returns with no toolbar content when the context or document is null.
            if (context == null || document == null)
            {
                return;
            }

            using (ShellCommands.AddDocumentToolBarContent(context))
            {
                using (context.AddGroup(ShellToolBar.LeftGroupCommand))
                {
                    context.Add(CommandHelpers.SeparatorItem);
                    context.Add(CreateCommonToolbarButton(ToolbarTool.PanTool, InstrumentCameraResources.Pan, InstrumentCameraImages.Pan_16x16, "toggle"));
                    context.Add(CreateCommonToolbarButton(ToolbarTool.ZoomInTool, InstrumentCameraResources.ZoomIn, InstrumentCameraImages.ZoomIn_16x16, "toggle"));
                    context.Add(CreateCommonToolbarButton(ToolbarTool.ZoomOutTool, InstrumentCameraResources.ZoomOut, InstrumentCameraImages.ZoomOut_16x16, "toggle"));
                    context.Add(CommandHelpers.SeparatorItem);
                    context.Add(CreateCommonToolbarButton(ToolbarTool.Zoom1To1Tool, InstrumentCameraResources.Zoom100, InstrumentCameraImages.Zoom100_16x16, "button"));
                    context.Add(CreateCommonToolbarButton(ToolbarTool.ZoomToFitTool, InstrumentCameraResources.ZoomToFit, InstrumentCameraImages.ZoomToFit_16x16, "button"));
                    context.Add(CreateCommonToolbarButton(ToolbarTool.SaveImageTool, InstrumentCameraResources.SaveImage, InstrumentCameraImages.SaveImage_16x16, "button"));
                }
            }
        }

        /// <summary>
        /// Creates the command content for the main menu.
        /// </summary>
        /// <param name="context">The command presentation context used to creat the commands in.</param>
        /// <param name="document">The document that contains this instrument.</param>
        public void CreateMenuItemCommandContent(ICommandPresentationContext context, Shell.Document document)
        {
            using (ShellCommands.AddMenuContent(context))
            {
                context.Add(MenuPathCommands.FileMenu);

                context.Add(new ShellCommandInstance(CreateLoadConfigurationCommand())
                {
                    Weight = 0.2,
                    MenuParent = MenuPathCommands.FileMenu
                });
            }
        }

        /// <summary>
        /// Creates the attribute action lists for this view model.
        /// </summary>
        /// <returns>Create a model attribute list.</returns>
        protected override IModelAttributeActionList CreateModelAttributeActionList()
        {
            return AttributeActionListFactory.CreateModelAttributeActionList(NotifyPropertyChanged);
        }

        /// <summary>
        /// Gets the enumerable of <see cref="IAttribute"/>s that cause layout changes when updated.
        /// </summary>
        /// <returns>An enumerable of attributes.</returns>
        protected override IEnumerable<IAttribute> GetAttributesCausingLayoutChange()
        {
            return Enumerable.Empty<IAttribute>();
        }

        #endregion BaseInstrumentViewModel Methods

        private void UpdateImage(nint imagePtr) => ImageView.displayControl.UpdateImageExternal(imagePtr);

        private ShellRelayCommand CreateCommonToolbarButton(ToolbarTool tool, string label, ImageSource smallImageSource, string buttonType)
        {
            ShellRelayCommand.CanExecuteHandler updateState =
                new ShellRelayCommand.CanExecuteHandler((p, h, s) =>
                {
                    // Only checkable (toggle) buttons show as checked; plain buttons always stay
                    // enabled.
                    if (p is CheckableCommandParameter checkableParameter)
                    {
                        checkableParameter.IsChecked = ImageView.displayControl.SelectedTool == tool;
                    }

                    return true;
                });

            var command = new ShellRelayCommand((p, h, s) =>
            {
                // Clearing the tool before setting it makes the control see a change even when the
                // same tool is picked again.
                ImageView.displayControl.SelectedTool = ToolbarTool.NoTool;
                ImageView.displayControl.SelectedTool = tool;
            }, updateState);

            command.LabelTitle = label;
            command.UIType = buttonType;
            command.SmallImageSource = smallImageSource;
            // The label and tool together make the id, so two tools must never share the same
            // label.
            command.UniqueId = label + tool;
            return command;
        }

        /// <summary>
        /// Called to created the load configuration command.
        /// </summary>
        /// <returns>The new command.</returns>
        private ICommandEx CreateLoadConfigurationCommand()
        {
            return new ShellCommandInstance(new ShellRelayCommand(
                (p, h, s) =>
                {
                    // LoadConfiguration runs inside a hardware update action with
                    // UpdateBehavior.UpdateAll.
                    UpdateAction action = new UpdateAction(
                        () =>
                        {
                            ((Instrument)Instrument).LoadConfiguration();
                        },
                        UpdateBehavior.UpdateAll);
                    Instrument.UpdateHardwareWithAction(action);
                })) { UniqueId = "NI.InstrumentFramework.Design.InstrumentViewModel.LoadConfigurationCommand", LabelTitle = InstrumentCameraResources.LoadConfiguration };
        }

        public void OnCameraChange()
        {
            Channel channel = InstrumentMemento.SelectedChannel;
            // The combo box is rebuilt with a strategy that removes and recreates the channel when
            // the camera changes.
            var strategy = new EnumViewModelAttributeStrategyForEnumAttributeWithChannelRemoveCreate<string>(Instrument, channel.Source);
            CameraSource = channel.Source.CreateEnumViewModelAttribute(Instrument, null, InstrumentCameraResources.SelectedCamera, EnumControlType.Combo, strategy);

            // Do not reintroduce table rows unless the selected camera changed.
            if (channel.UpdateAttributeTree)
            {
                this.TableViewModel.TableDataSource.RemoveRows();
                channel.CreateTableRowViewModels(Instrument, this.TableViewModel.TableDataSource);

                // Useful when the combo box is already displaying the correct setting, but the application
                // just needs to re-query.
                if (InstrumentMemento.ForceCameraRefresh)
                {
                    // Assigning the value to itself forces a re-query when the combo box already
                    // shows the right camera.
                    CameraSource.CurrentValueAsString = CameraSource.CurrentValueAsString;
                    InstrumentMemento.ForceCameraRefresh = false;
                }
            }

            // Cleared in every case, so later attribute changes do not rebuild the table until the
            // channel sets the flag again.
            channel.UpdateAttributeTree = false;
            InstrumentMemento.SelectedCameraName = channel.Source.CurrentValue;
            InstrumentMemento.SelectedCameraDisplayName = channel.Source.CurrentValueAsString;
        }
    }
}
