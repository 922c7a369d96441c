// Stand-in for the host's documents, document types, envoys, soft front panels and project items:
// the registrations the host reads from a plug-in's exports, and a task document that saves and
// reopens its instrument's configuration.
using System;
using System.IO;
using NationalInstruments.Composition;
using NationalInstruments.InstrumentFramework;
using Newtonsoft.Json.Linq;

namespace NationalInstruments.Shell
{
    /// <summary>Exports an envoy service factory.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ExportEnvoyServiceFactoryAttribute : Attribute
    {
        /// <summary>Initializes a new instance of the <see cref="ExportEnvoyServiceFactoryAttribute"/> class.</summary>
        public ExportEnvoyServiceFactoryAttribute(Type serviceType)
        {
        }
    }

    /// <summary>A document the shell shows.</summary>
    public abstract class Document
    {
        /// <summary>Initializes a new instance of the <see cref="Document"/> class.</summary>
        protected Document(ICompositionHost host)
        {
        }
    }
}

namespace NationalInstruments.SourceModel
{
    /// <summary>Stands for a model element, such as a document in a project.</summary>
    public class Envoy
    {
    }
}

namespace NationalInstruments.SourceModel.Envoys
{
    /// <summary>Initializes envoys.</summary>
    public interface IInitializeEnvoy
    {
    }

    /// <summary>Binds a factory to a model definition type by name.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class BindsToModelDefinitionTypeAttribute : Attribute
    {
        /// <summary>Initializes a new instance of the <see cref="BindsToModelDefinitionTypeAttribute"/> class.</summary>
        public BindsToModelDefinitionTypeAttribute(string name) => Name = name;

        /// <summary>Gets the model definition type name.</summary>
        public string Name { get; }
    }
}

namespace NationalInstruments.Core
{
    /// <summary>Names an interface a factory provides.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ProvidedInterfaceAttribute : Attribute
    {
        /// <summary>Initializes a new instance of the <see cref="ProvidedInterfaceAttribute"/> class.</summary>
        public ProvidedInterfaceAttribute(Type interfaceType)
        {
        }
    }
}

namespace NationalInstruments.ProjectExplorer
{
    /// <summary>Information about a project item.</summary>
    public interface IProjectItemInfo
    {
    }

    /// <summary>Provides context menu items of a project item.</summary>
    public interface IProjectItemProvideContextMenuItems
    {
    }
}

namespace NationalInstruments.SoftFrontPanel.Design
{
    /// <summary>A soft front panel.</summary>
    public interface ISoftFrontPanel
    {
    }

    /// <summary>Base of soft front panels.</summary>
    public abstract class BaseSoftFrontPanel : ISoftFrontPanel
    {
        /// <summary>Initializes a new instance of the <see cref="BaseSoftFrontPanel"/> class.</summary>
        protected BaseSoftFrontPanel(string instrumentName) => InstrumentName = instrumentName;

        /// <summary>Gets the instrument name the panel pairs with.</summary>
        public string InstrumentName { get; }
    }
}

namespace NationalInstruments.DocumentModel
{
    /// <summary>Registers a document type and its file type.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ExportDocumentAndFileTypeAttribute : Attribute
    {
        /// <summary>Initializes a new instance of the <see cref="ExportDocumentAndFileTypeAttribute"/> class.</summary>
        public ExportDocumentAndFileTypeAttribute(
            string name,
            Type nameResourceType,
            string nameResourceKey,
            Type descriptionResourceType,
            string descriptionResourceKey,
            Type fileTypeResourceType,
            string fileTypeResourceKey,
            string documentKindKey,
            string fileExtension)
        {
            Name = name;
            FileExtension = fileExtension;
        }

        /// <summary>Gets the document type name.</summary>
        public string Name { get; }

        /// <summary>Gets the file extension.</summary>
        public string FileExtension { get; }

        /// <summary>Gets or sets the priority.</summary>
        public double RelavativePriority { get; set; }

        /// <summary>Gets or sets the parent types it can be opened for.</summary>
        public string[] CanOpenForParentTypes { get; set; }

        /// <summary>Gets or sets the 16-pixel file type icon.</summary>
        public string FileTypeIconPath16 { get; set; }

        /// <summary>Gets or sets the 32-pixel file type icon.</summary>
        public string FileTypeIconPath32 { get; set; }

        /// <summary>Gets or sets the document kind icon.</summary>
        public string DocumentKindIconPath { get; set; }

        /// <summary>Gets or sets a value indicating whether users can add it.</summary>
        public bool IsUserAddable { get; set; }

        /// <summary>Gets or sets the 16-pixel image.</summary>
        public string ImagePath16 { get; set; }

        /// <summary>Gets or sets the 32-pixel image.</summary>
        public string ImagePath32 { get; set; }

        /// <summary>Gets or sets a value indicating whether it is a task document.</summary>
        public bool IsTaskDocument { get; set; }
    }
}

namespace NationalInstruments.InstrumentFramework.Document.Resources
{
    /// <summary>The framework's document strings.</summary>
    public static class Strings
    {
        /// <summary>Gets the name of configuration files.</summary>
        public static string FileExtensionName => "Configuration file";
    }
}

namespace NationalInstruments.InstrumentFramework.Document.SourceModel
{
    /// <summary>A document that hosts an instrument; it saves and reopens the instrument's configuration.</summary>
    public class TaskDocument : NationalInstruments.Shell.Document
    {
        /// <summary>Initializes a new instance of the <see cref="TaskDocument"/> class.</summary>
        public TaskDocument(ICompositionHost host)
            : base(host)
        {
        }

        /// <summary>Gets a value indicating whether the configuration pane shows.</summary>
        public virtual bool ShowConfigurationPane => true;

        /// <summary>Gets or sets the instrument.</summary>
        public IInstrument Instrument { get; set; }

        /// <summary>Writes the instrument's exchanged configuration to the file.</summary>
        public void Save(string path)
        {
            var configuration = new JObject();
            Instrument.ExportConfiguration(configuration);
            File.WriteAllText(path, configuration.ToString());
        }

        /// <summary>Reads the instrument's configuration from the file.</summary>
        public void Open(string path)
        {
            Instrument.ImportConfiguration(JObject.Parse(File.ReadAllText(path)));
        }
    }

    /// <summary>Base of task document types.</summary>
    public abstract class BaseTaskDocumentType
    {
        /// <summary>Gets or sets the composition host.</summary>
        public ICompositionHost Host { get; set; }

        /// <summary>Creates a document.</summary>
        public abstract NationalInstruments.Shell.Document CreateDocument(NationalInstruments.SourceModel.Envoy envoy);
    }

    /// <summary>Base of the envoy initializer factories of task documents.</summary>
    public abstract class BaseTaskInitializeEnvoyFactory
    {
    }

    /// <summary>Base of the project item factories of task documents.</summary>
    public abstract class BaseTaskProjectItemInfoFactory
    {
    }
}
