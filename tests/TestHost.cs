using System.IO;
using System.Linq;
using NationalInstruments.InstrumentFramework;
using NationalInstruments.InstrumentFramework.Camera;
using SimulatedCamera;

namespace Camera.Tests
{
    /// <summary>Joins the plug-in with the host stand-ins as the host program does.</summary>
    internal sealed class TestHost
    {
        public TestHost(params string[] cameras)
        {
            DataFolder = Path.Combine(Path.GetTempPath(), "camera-tests-" + Path.GetRandomFileName());
            Factory = new CameraDriverFactory(cameras.Select(name => new SimulatedCameraDevice("Model " + name, name)), DataFolder);
            DeviceManager.AddDevices(Factory.Cameras.Select(camera => camera.DeviceInformation));
            Parameters = new InstrumentConstructorParameters(DeviceManager, Factory, Notifications, null);
        }

        public string DataFolder { get; }

        public CameraDriverFactory Factory { get; }

        public DeviceManager DeviceManager { get; } = new DeviceManager();

        public InstrumentNotificationCollection Notifications { get; } = new InstrumentNotificationCollection();

        public InstrumentConstructorParameters Parameters { get; }
    }
}
