// Stand-in for a camera and its driver: simulated cameras behind the plug-in's IDriverOperations,
// with real attribute values, configuration files and frames; handed to the instrument through the
// host's driver factory.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using NationalInstruments.InstrumentFramework;
using NationalInstruments.InstrumentFramework.Camera;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using IDriverOperations = NationalInstruments.InstrumentFramework.Camera.IDriverOperations;

namespace SimulatedCamera
{
    /// <summary>A simulated camera: a model (the device name), a camera name (the source) and its values.</summary>
    public sealed class SimulatedCameraDevice
    {
        /// <summary>Initializes a new instance of the <see cref="SimulatedCameraDevice"/> class.</summary>
        public SimulatedCameraDevice(string model, string name)
        {
            Model = model;
            Name = name;
            Values = CameraAttribute.All.ToDictionary(attribute => attribute.Path, attribute => attribute.Default);
        }

        /// <summary>Gets the model name.</summary>
        public string Model { get; }

        /// <summary>Gets the camera name.</summary>
        public string Name { get; }

        /// <summary>Gets or sets a value indicating whether the camera is connected.</summary>
        public bool Connected { get; set; } = true;

        /// <summary>Gets the device entry for the host's device manager.</summary>
        public DeviceCreationInformation DeviceInformation => new DeviceCreationInformation(
            null, Model, new HelpSource(), DeviceType.Camera, 0, Name, string.Empty, DeviceConnectionMode.Normal, DevicePresence.Present, default(SyncDomainInfo));

        /// <summary>Gets the current values by attribute path.</summary>
        internal Dictionary<string, object> Values { get; }
    }

    /// <summary>One attribute of the simulated cameras.</summary>
    internal sealed class CameraAttribute
    {
        public static readonly CameraAttribute[] All =
        {
            new CameraAttribute("Acquisition::Image::Width", 64L, 1, 1024, true, "Width of the image in pixels."),
            new CameraAttribute("Acquisition::Image::Height", 48L, 1, 1024, true, "Height of the image in pixels."),
            new CameraAttribute("Acquisition::Image::Pattern", "Gradient", 0, 0, false, "Gradient shades each pixel by its place; Flat shades all alike."),
            new CameraAttribute("Acquisition::Exposure::Gain", 1.0, 0.1, 8, false, "Factor each pixel value is multiplied by."),
            new CameraAttribute("Information::Device::FrameCount", 0L, 0, 0, false, "Number of frames acquired in this session.") { ReadOnly = true },
        };

        public static readonly string[] Patterns = { "Gradient", "Flat" };

        private CameraAttribute(string path, object defaultValue, double minimum, double maximum, bool sizeLike, string help)
        {
            Path = path;
            Default = defaultValue;
            Minimum = minimum;
            Maximum = maximum;
            SizeLike = sizeLike;
            Help = help;
        }

        public string Path { get; }

        public object Default { get; }

        public double Minimum { get; }

        public double Maximum { get; }

        public bool SizeLike { get; }

        public string Help { get; }

        public bool ReadOnly { get; private set; }

        /// <summary>Returns the value converted to the attribute's type, or throws when it does not fit.</summary>
        public object Check(object value)
        {
            var converted = Convert.ChangeType(value, Default.GetType(), System.Globalization.CultureInfo.InvariantCulture);
            if (converted is string text ? !Patterns.Contains(text) : Convert.ToDouble(converted) < Minimum || Convert.ToDouble(converted) > Maximum)
            {
                throw new ArgumentOutOfRangeException(Path, value, Path + " does not take " + value + ".");
            }

            return converted;
        }
    }

    /// <summary>The driver of the simulated cameras.</summary>
    public sealed class CameraDriverOperations : IDriverOperations
    {
        private readonly IReadOnlyList<SimulatedCameraDevice> cameras;
        private readonly string dataFolder;
        private SimulatedCameraDevice session;
        private bool acquiring;
        private IntPtr buffer;
        private int bufferSize;

        /// <summary>Initializes a new instance of the <see cref="CameraDriverOperations"/> class.</summary>
        public CameraDriverOperations(IReadOnlyList<SimulatedCameraDevice> cameras, string dataFolder)
        {
            this.cameras = cameras;
            this.dataFolder = dataFolder;
        }

        /// <summary>Gets the buffer number of the last frame.</summary>
        public uint BufferNumber { get; private set; }

        /// <inheritdoc />
        public void OpenSession(string cameraName, string configuration)
        {
            var camera = cameras.FirstOrDefault(c => c.Name == cameraName) ?? throw new InvalidOperationException("Camera " + cameraName + " is unknown.");
            if (!camera.Connected)
            {
                throw new InvalidOperationException("Camera " + cameraName + " is not connected.");
            }

            CloseSession();
            var file = ConfigurationFile(camera, string.Empty);
            if (File.Exists(file))
            {
                Apply(camera, File.ReadAllText(file));
            }

            if (!string.IsNullOrEmpty(configuration))
            {
                Apply(camera, configuration);
            }

            session = camera;
            BufferNumber = 0;
            camera.Values["Information::Device::FrameCount"] = 0L;
        }

        /// <inheritdoc />
        public void CloseSession()
        {
            session = null;
            acquiring = false;
            Marshal.FreeHGlobal(buffer);
            buffer = IntPtr.Zero;
            bufferSize = 0;
        }

        /// <inheritdoc />
        public void Start()
        {
            Session();
            acquiring = true;
        }

        /// <inheritdoc />
        public void Stop() => acquiring = false;

        /// <inheritdoc />
        public void Abort() => acquiring = false;

        /// <inheritdoc />
        public bool TryRead(out nint image, out uint bufferNumber)
        {
            image = IntPtr.Zero;
            bufferNumber = 0;
            if (session == null || !session.Connected || !acquiring)
            {
                return false;
            }

            var values = session.Values;
            int width = (int)(long)values["Acquisition::Image::Width"], height = (int)(long)values["Acquisition::Image::Height"];
            if (bufferSize != width * height)
            {
                Marshal.FreeHGlobal(buffer);
                bufferSize = width * height;
                buffer = Marshal.AllocHGlobal(bufferSize);
            }

            bufferNumber = ++BufferNumber;
            values["Information::Device::FrameCount"] = (long)bufferNumber;
            var gain = (double)values["Acquisition::Exposure::Gain"];
            var gradient = (string)values["Acquisition::Image::Pattern"] == "Gradient";
            var pixels = new byte[bufferSize];
            for (int i = 0; i < pixels.Length; i++)
            {
                // Unlike a real camera, which delivers sensor images, frames here are computed:
                // each pixel is its column plus row (Gradient) or 0 (Flat), plus the buffer
                // number, times the gain, modulo 256.
                pixels[i] = (byte)((((gradient ? (i % width) + (i / width) : 0) + bufferNumber) * gain) % 256);
            }

            Marshal.Copy(pixels, 0, buffer, pixels.Length);
            image = buffer;
            return true;
        }

        /// <inheritdoc />
        public IList<IDriverAttribute> CreateAllCameraAttributes()
        {
            Session();
            return CameraAttribute.All.Select(attribute =>
            {
                var access = attribute.ReadOnly ? AttributeAccessBehavior.AlwaysReadOnly : AttributeAccessBehavior.AlwaysReadWrite;
                var update = attribute.SizeLike ? UpdateBehavior.RespectHardwareProperty : UpdateBehavior.Immediate;
                var help = new DynamicHelpSource(attribute.Help);
                switch (attribute.Default)
                {
                    case long _:
                        return AttributeFactory.CreateDriverAttribute<long>(access, update, help, attribute.Path, (long)Read(attribute.Path), (d, v) => Driver(d).Write(attribute.Path, v), d => (long)Driver(d).Read(attribute.Path));
                    case double _:
                        return AttributeFactory.CreateDriverAttribute<double>(access, update, help, attribute.Path, (double)Read(attribute.Path), (d, v) => Driver(d).Write(attribute.Path, v), d => (double)Driver(d).Read(attribute.Path));
                    default:
                        return AttributeFactory.CreateEnumDriverAttribute(access, update, help, attribute.Path, CameraAttribute.Patterns, (string)Read(attribute.Path), (d, v) => Driver(d).Write(attribute.Path, v), d => (string)Driver(d).Read(attribute.Path));
                }
            }).ToList();
        }

        /// <inheritdoc />
        public void UpdateEnabledState(IDriverAttribute cameraAttribute)
        {
            if (CameraAttribute.All.Any(attribute => attribute.SizeLike && attribute.Path == cameraAttribute.Tag))
            {
                if (acquiring)
                {
                    cameraAttribute.MarkReadOnly();
                }
                else
                {
                    cameraAttribute.UpdateReadWriteAccess();
                }
            }
        }

        /// <inheritdoc />
        public void SaveConfiguration(string filePath)
        {
            var camera = Session();
            var file = ConfigurationFile(camera, filePath);
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(file)));
            var values = new JObject();
            foreach (var attribute in CameraAttribute.All.Where(attribute => !attribute.ReadOnly))
            {
                values[attribute.Path] = JToken.FromObject(camera.Values[attribute.Path]);
            }

            File.WriteAllText(file, values.ToString());
        }

        /// <inheritdoc />
        public void LoadConfiguration(string filePath) => Apply(Session(), File.ReadAllText(filePath));

        private static CameraDriverOperations Driver(NationalInstruments.InstrumentFramework.IDriverOperations driverOperations) => (CameraDriverOperations)driverOperations;

        /// <summary>Applies the attribute values of a configuration (a JSON object by attribute path); other keys are not the camera's.</summary>
        private static void Apply(SimulatedCameraDevice camera, string configuration)
        {
            JObject values;
            try
            {
                values = JObject.Parse(configuration);
            }
            catch (JsonException e)
            {
                throw new InvalidDataException("The camera configuration cannot be read: " + e.Message, e);
            }

            var changes = CameraAttribute.All.Where(attribute => !attribute.ReadOnly && values[attribute.Path] != null)
                .ToDictionary(attribute => attribute.Path, attribute => attribute.Check(((JValue)values[attribute.Path]).Value));
            changes.ToList().ForEach(change => camera.Values[change.Key] = change.Value);
        }

        private string ConfigurationFile(SimulatedCameraDevice camera, string filePath) =>
            string.IsNullOrEmpty(filePath) ? Path.Combine(dataFolder, camera.Name + ".icd") : filePath;

        private SimulatedCameraDevice Session()
        {
            if (session == null || !session.Connected)
            {
                throw new InvalidOperationException("No camera session is open.");
            }

            return session;
        }

        private object Read(string path) => Session().Values[path];

        private void Write(string path, object value)
        {
            var attribute = CameraAttribute.All.First(a => a.Path == path);
            if (attribute.ReadOnly)
            {
                throw new InvalidOperationException(path + " is read-only.");
            }

            Session().Values[path] = attribute.Check(value);
        }
    }

    /// <summary>Validates channel names of camera instruments.</summary>
    public sealed class CameraNameValidator : INameValidator
    {
    }

    /// <summary>The driver factory the host hands the camera instrument: it creates the simulated cameras' driver.</summary>
    public sealed class CameraDriverFactory : IDriverFactory
    {
        private readonly List<CameraDriverOperations> drivers = new List<CameraDriverOperations>();

        /// <summary>Initializes a new instance of the <see cref="CameraDriverFactory"/> class.</summary>
        public CameraDriverFactory(IEnumerable<SimulatedCameraDevice> cameras, string dataFolder)
        {
            Cameras = cameras.ToList();
            DataFolder = dataFolder;
        }

        /// <summary>Gets the cameras.</summary>
        public IReadOnlyList<SimulatedCameraDevice> Cameras { get; }

        /// <summary>Gets the folder of the cameras' own configuration files.</summary>
        public string DataFolder { get; }

        /// <summary>Gets the drivers created.</summary>
        public IReadOnlyList<CameraDriverOperations> Drivers => drivers;

        /// <inheritdoc />
        public NationalInstruments.InstrumentFramework.IDriverOperations CreateDriverOperations()
        {
            var driver = new CameraDriverOperations(Cameras, DataFolder);
            drivers.Add(driver);
            return driver;
        }

        /// <inheritdoc />
        public INameValidator CreateNameValidator() => new CameraNameValidator();
    }
}
