/*
 * Checks how the camera plug-in registers with the host: the factory's reported properties and how
 * it creates instruments, and that the document type, the front panel and both envoy factories
 * carry the same unlocalized instrument name.
 */
using System.Linq;
using System.Reflection;
using NationalInstruments.Composition;
using NationalInstruments.DocumentModel;
using NationalInstruments.InstrumentFramework.Camera;
using NationalInstruments.InstrumentFramework.Camera.SourceModel;
using NationalInstruments.SourceModel.Envoys;
using Xunit;

namespace Camera.Tests
{
    public class RegistrationTests
    {
        [Fact]
        public void FactoryCreatesANewInstrumentEachCallAndTheNoCameraEntryOnce()
        {
            var host = new TestHost("cam0");
            var factory = new InstrumentFactory();

            // Both calls share one set of host parameters and so one device manager; the count
            // below shows that the second call does not add the "  !FirstSource" device again.
            var first = factory.CreateInstrument(host.Parameters);
            var second = factory.CreateInstrument(host.Parameters);

            Assert.NotSame(first, second);
            Assert.Equal(1, host.DeviceManager.Devices.Count(device => device.Name == "  !FirstSource"));
            Assert.Equal(new object[] { "Camera", "Video input", true, false, 0.209 }, new object[] { factory.Name, factory.SignalType, factory.HasInputChannels, factory.HasOutputChannels, factory.Weight });
        }

        [Fact]
        public void DocumentTypePanelAndEnvoysBindToTheInstrumentName()
        {
            const string name = InstrumentFactory.UnlocalizedInstrumentName;
            var documentType = typeof(TaskDocumentType).GetCustomAttribute<ExportDocumentAndFileTypeAttribute>();
            // CreateDocument is given null and its result is cast, so this line also fails if the
            // document type produces some other document class.
            var document = (CameraTaskDocument)new TaskDocumentType().CreateDocument(null);

            Assert.Equal(new[] { name, ".config" }, new[] { documentType.Name, documentType.FileExtension });
            Assert.False(document.ShowConfigurationPane);
            Assert.Equal(name, typeof(InstrumentFactory).GetCustomAttribute<ExportInstrumentFactoryAttribute>().Name);
            Assert.Equal(name, new SoftFrontPanel().InstrumentName);
            Assert.All(new[] { typeof(TaskInitializeEnvoyFactory), typeof(TaskProjectItemInfoFactory) }, type => Assert.Equal(name, type.GetCustomAttribute<BindsToModelDefinitionTypeAttribute>().Name));
        }
    }
}
