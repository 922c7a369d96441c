using System.Linq;
using NationalInstruments.InstrumentFramework;
using NationalInstruments.InstrumentFramework.Camera;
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

            var first = factory.CreateInstrument(host.Parameters);
            var second = factory.CreateInstrument(host.Parameters);

            Assert.NotSame(first, second);
            Assert.Equal(1, host.DeviceManager.Devices.Count(device => device.Name == "  !FirstSource"));
            Assert.Equal("Camera", factory.Name);
        }
    }
}
