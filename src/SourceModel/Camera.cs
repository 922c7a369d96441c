/*
 * Registers the camera with the document and project system. The exported document and file type
 * ties the unlocalized instrument name to localized names, the ".config" extension, icons and the
 * factory's priority weight. It also marks the camera as a user-addable task document.
 * CameraTaskDocumentType.CreateDocument builds a CameraTaskDocument with the configuration pane
 * hidden. The soft front panel, envoy initializer and project item info factories are bound to the
 * same unlocalized name and take all their behavior from their base classes.
 */
using NationalInstruments.Core;
using NationalInstruments.DocumentModel;
using NationalInstruments.InstrumentFramework.Document.SourceModel;
using NationalInstruments.ProjectExplorer;
using NationalInstruments.Shell;
using NationalInstruments.SoftFrontPanel.Design;
using NationalInstruments.SourceModel;
using NationalInstruments.SourceModel.Envoys;
using System.ComponentModel.Composition;

namespace NationalInstruments.InstrumentFramework.Camera.SourceModel
{
    public class CameraTaskDocument : TaskDocument
    {
        public CameraTaskDocument(Composition.ICompositionHost host) : base(host)
        {
        }

        /// <summary>
        /// Hides the configuration pane; the channel also returns no configuration pane attributes.
        /// </summary>
        public override bool ShowConfigurationPane
        {
            get
            {
                return false;
            }
        }
    }

    /// <summary>
    /// Abstract; the exported TaskDocumentType below is its concrete form, and it inherits this
    /// CreateDocument.
    /// </summary>
    public abstract class CameraTaskDocumentType : BaseTaskDocumentType
    {
        public override Shell.Document CreateDocument(Envoy envoy)
        {
            return new CameraTaskDocument(Host);
        }
    }

    [Export(typeof(ISoftFrontPanel))]
    public sealed class SoftFrontPanel : BaseSoftFrontPanel
    {
        /// <summary>
        /// Passes the same unlocalized name that InstrumentFactory is exported under, which links
        /// this panel to that instrument kind.
        /// </summary>
        public SoftFrontPanel() : base(InstrumentFactory.UnlocalizedInstrumentName)
        {
        }
    }

    /// <summary>
    /// Priority reuses InstrumentFactory.RelativeImportance. The same images serve as both the
    /// file-type icons and the item images at 16 and 32 pixels.
    /// </summary>
    [ExportDocumentAndFileType(
    InstrumentFactory.UnlocalizedInstrumentName,
    typeof(Resources.Strings),
    nameof(Resources.Strings.Camera),
    typeof(Resources.Strings),
    nameof(Resources.Strings.Camera),
    typeof(Document.Resources.Strings),
    nameof(Document.Resources.Strings.FileExtensionName),
    nameof(Resources.Strings.Camera),
    ".config",
    RelavativePriority = InstrumentFactory.RelativeImportance,
    CanOpenForParentTypes = new[] { "openDocument {0}" },
    FileTypeIconPath16 = "pack://application:,,,/NationalInstruments.InstrumentFramework.Camera.Plugin;component/resources/images/camera_16x16.png",
    FileTypeIconPath32 = "pack://application:,,,/NationalInstruments.InstrumentFramework.Camera.Plugin;component/resources/images/camera_32x32.png",
    DocumentKindIconPath = "pack://application:,,,/NationalInstruments.InstrumentFramework.Camera.Plugin;component/resources/ninegridimages/camera_40x40.xml",
    IsUserAddable = true,
    ImagePath16 = "pack://application:,,,/NationalInstruments.InstrumentFramework.Camera.Plugin;component/resources/images/camera_16x16.png",
    ImagePath32 = "pack://application:,,,/NationalInstruments.InstrumentFramework.Camera.Plugin;component/resources/images/camera_32x32.png",
    IsTaskDocument = true)]
    public sealed class TaskDocumentType : CameraTaskDocumentType
    {
        // Holds the same resource key that the export attribute above names for the display
        // strings.
        private const string NameResourceKey = nameof(Resources.Strings.Camera);
    }

    [ExportEnvoyServiceFactory(typeof(IInitializeEnvoy))]
    [BindsToModelDefinitionType(InstrumentFactory.UnlocalizedInstrumentName)]
    public sealed class TaskInitializeEnvoyFactory : BaseTaskInitializeEnvoyFactory
    {
    }
    
    [ExportEnvoyServiceFactory(typeof(IProjectItemInfo))]
    [ProvidedInterface(typeof(IProjectItemProvideContextMenuItems))]
    [BindsToModelDefinitionType(InstrumentFactory.UnlocalizedInstrumentName)]
    public sealed class TaskProjectItemInfoFactory : BaseTaskProjectItemInfoFactory
    {
    }
}
