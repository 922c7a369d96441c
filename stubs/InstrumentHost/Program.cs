// Stand-in for the host application: it registers the camera plug-in's exported factory and
// document type, hands the instrument the simulated cameras, and drives it from commands read
// one a line from standard input.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using NationalInstruments.Composition;
using NationalInstruments.Core;
using NationalInstruments.DocumentModel;
using NationalInstruments.InstrumentFramework;
using NationalInstruments.InstrumentFramework.Camera;
using NationalInstruments.InstrumentFramework.Camera.Internal;
using NationalInstruments.InstrumentFramework.Document.SourceModel;
using NationalInstruments.SourceModel;
using SimulatedCamera;
using Instrument = NationalInstruments.InstrumentFramework.Camera.Internal.Instrument;

namespace InstrumentHost
{
    /// <summary>The composition host the host application hands to the document type.</summary>
    internal sealed class CompositionHost : ICompositionHost
    {
    }

    /// <summary>The host program: command line, registration, and the command loop.</summary>
    internal static class Program
    {
        /// <summary>The "no camera" source the plug-in adds to the device manager.</summary>
        private const string NoCameraSource = "  !FirstSource";

        /// <summary>The document file, saved by save and reopened at start.</summary>
        private static string documentPath;

        /// <summary>The folder of the cameras' own .icd files.</summary>
        private static string dataFolder;

        /// <summary>The driver factory handed to the instrument; it holds the simulated cameras.</summary>
        private static CameraDriverFactory factory;

        /// <summary>The host's device manager.</summary>
        private static DeviceManager deviceManager;

        /// <summary>The host's notification collection.</summary>
        private static InstrumentNotificationCollection notifications;

        /// <summary>The instrument the plug-in's factory created.</summary>
        private static Instrument instrument;

        /// <summary>The document the plug-in's document type created.</summary>
        private static TaskDocument document;

        /// <summary>The host's view model of the instrument.</summary>
        private static HostViewModel viewModel;

        /// <summary>Gets the instrument's memento.</summary>
        private static InstrumentMemento Memento => (InstrumentMemento)instrument.Memento;

        /// <summary>Gets the selected channel; throws when there is none yet.</summary>
        private static Channel SelectedChannel =>
            Memento.Channels.Any() ? Memento.SelectedChannel : throw new InvalidOperationException("No camera channel yet; use select.");

        /// <summary>Starts the host: <c>InstrumentHost.exe &lt;document.config&gt; &lt;model:camera&gt; [...]</c>.</summary>
        [STAThread]
        private static int Main(string[] args)
        {
            if (args.Length < 2 || args.Skip(1).Any(arg => arg.LastIndexOf(':') <= 0))
            {
                Console.Error.WriteLine("usage: InstrumentHost.exe <document.config> <model:camera> [<model:camera> ...]");
                return 2;
            }

            documentPath = Path.GetFullPath(args[0]);
            var folder = Environment.GetEnvironmentVariable("CAMERA_DATA_FOLDER");
            dataFolder = string.IsNullOrEmpty(folder) ? Path.Combine(Path.GetDirectoryName(documentPath), "data") : Path.GetFullPath(folder);
            var cameras = args.Skip(1).Select(arg => new SimulatedCameraDevice(arg.Substring(0, arg.LastIndexOf(':')), arg.Substring(arg.LastIndexOf(':') + 1)));
            factory = new CameraDriverFactory(cameras, dataFolder);
            deviceManager = new DeviceManager();
            deviceManager.AddDevices(factory.Cameras.Select(camera => camera.DeviceInformation));
            notifications = new InstrumentNotificationCollection();
            Register(new InstrumentConstructorParameters(deviceManager, factory, notifications, null));
            Console.WriteLine("data folder: " + dataFolder);
            if (!File.Exists(documentPath))
            {
                Console.WriteLine("new document " + documentPath);
            }
            else
            {
                try
                {
                    document.Open(documentPath);
                    Console.WriteLine("opened " + documentPath + (Memento.Channels.Any() ? ": camera " + Memento.SelectedChannel.Source.CurrentValueAsString : string.Empty));
                }
                catch (Exception e)
                {
                    Console.WriteLine("error: opening " + documentPath + ": " + e.Message);
                }
            }

            var seen = new HashSet<Notification>();
            PrintNewNotifications(seen);
            string line;
            while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
            {
                if (line.Trim().Length == 0)
                {
                    continue;
                }

                Console.WriteLine("> " + line.Trim());
                try
                {
                    Execute(line.Trim().Split(new[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries));
                }
                catch (Exception e)
                {
                    Console.WriteLine("error: " + e.Message);
                }

                PrintNewNotifications(seen);
            }

            return 0;
        }

        /// <summary>
        /// Registers the plug-in as the host does: finds its exported instrument factory and its
        /// ".config" document type, creates the instrument and the document, and joins them.
        /// </summary>
        private static void Register(InstrumentConstructorParameters parameters)
        {
            var assembly = typeof(InstrumentFactory).Assembly;
            Type[] types;
            try
            {
                types = assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                // Types naming WPF cannot load under Mono; the exports the host needs do load.
                types = e.Types.Where(type => type != null).ToArray();
            }

            var factoryType = types.First(type => !type.IsAbstract && type.IsDefined(typeof(ExportInstrumentFactoryAttribute), false));
            var documentTypeType = types.First(type => !type.IsAbstract && type.GetCustomAttributes(typeof(ExportDocumentAndFileTypeAttribute), false)
                .Cast<ExportDocumentAndFileTypeAttribute>().Any(export => export.FileExtension == ".config"));
            var instrumentFactory = (IInstrumentFactory)Activator.CreateInstance(factoryType);
            Console.WriteLine("instrument factory: " + instrumentFactory.Name + ", signal type: " + instrumentFactory.SignalType);
            instrument = (Instrument)instrumentFactory.CreateInstrument(parameters);
            viewModel = new HostViewModel(instrument);
            var documentType = (BaseTaskDocumentType)Activator.CreateInstance(documentTypeType);
            documentType.Host = new CompositionHost();
            document = (TaskDocument)documentType.CreateDocument(new Envoy());
            document.Instrument = instrument;
        }

        /// <summary>Runs one command, given as its words (the third word holds the rest of the line).</summary>
        private static void Execute(string[] words)
        {
            var argument = words.Length > 1 ? words[1] : null;
            switch (words[0])
            {
                case "cameras":
                    ListCameras();
                    break;
                case "select":
                    Select(argument ?? throw new ArgumentException("select <camera|none>"));
                    break;
                case "attributes":
                    ListAttributes();
                    break;
                case "set":
                    SetAttribute(argument, words.Length > 2 ? words[2] : throw new ArgumentException("set <attribute path> <value>"));
                    break;
                case "start":
                    instrument.Start();
                    Console.WriteLine("started");
                    break;
                case "stop":
                    instrument.Stop();
                    Console.WriteLine("stopped");
                    break;
                case "frames":
                    Frames(int.Parse(argument ?? throw new ArgumentException("frames <n>"), CultureInfo.InvariantCulture));
                    break;
                case "load":
                    // The File menu's Load Configuration...: the dialog is answered by DialogAnswer.
                    var file = argument == null ? null : string.Join(" ", words.Skip(1));
                    DialogAnswer.Answer(file);
                    instrument.UpdateHardwareWithAction(new UpdateAction(() => instrument.LoadConfiguration(), UpdateBehavior.UpdateAll));
                    Console.WriteLine(file == null ? "load cancelled" : "loaded " + Path.GetFullPath(file));
                    ListAttributes();
                    break;
                case "save":
                    document.Save(documentPath);
                    Console.WriteLine("document saved to " + documentPath);
                    instrument.SaveConfiguration();
                    Console.WriteLine("camera configuration saved to " + Path.Combine(dataFolder, SelectedChannel.Source.CurrentValue + ".icd"));
                    break;
                case "refresh":
                    // The table tool bar's Refresh.
                    instrument.UpdateHardwareWithAction(new UpdateAction(() => instrument.RefreshAttributes(), UpdateBehavior.RespectHardwareProperty));
                    Console.WriteLine("refreshed");
                    ListAttributes();
                    break;
                case "connect":
                case "disconnect":
                    Connect(argument ?? throw new ArgumentException(words[0] + " <camera>"), words[0] == "connect");
                    break;
                default:
                    throw new ArgumentException("unknown command '" + words[0] + "'");
            }
        }

        /// <summary>Prints the device manager's devices, marking the selected one, and the camera selector.</summary>
        private static void ListCameras()
        {
            var selected = Memento.Channels.Any() ? Memento.SelectedChannel.Source.CurrentValue : null;
            foreach (var device in deviceManager.Devices)
            {
                Console.WriteLine((device.Source == selected ? "* " : "  ") + "device '" + device.Name + "', source '" + device.Source + "'");
            }

            if (selected == null)
            {
                Console.WriteLine("no camera channel yet");
                return;
            }

            var source = Memento.SelectedChannel.Source;
            foreach (var entry in source.SupportedEnumValueInformationPairs)
            {
                Console.WriteLine("  selector '" + entry.Key + "' -> '" + entry.Value.ValueAsString + "'" + (entry.Value.Enabled ? string.Empty : " (disabled)"));
            }

            Console.WriteLine("selector shows '" + source.CurrentValueAsString + "'");
        }

        /// <summary>
        /// Selects a camera: the first channel comes from the device-manager pane; later choices
        /// go through the view model's camera combo box.
        /// </summary>
        private static void Select(string camera)
        {
            var source = camera == "none" ? NoCameraSource : camera;
            if (!Memento.Channels.Any())
            {
                if (!deviceManager.Devices.Any(device => device.Source == source))
                {
                    throw new ArgumentException("unknown camera '" + camera + "'");
                }

                instrument.ChannelQueueManager.AddChannel(source);
            }
            else
            {
                var entry = Memento.SelectedChannel.Source.SupportedEnumValueInformationPairs.FirstOrDefault(pair => pair.Key == source);
                if (entry.Value == null)
                {
                    throw new ArgumentException("unknown camera '" + camera + "'");
                }

                viewModel.CameraSource.CurrentValueAsString = entry.Value.ValueAsString;
            }

            Console.WriteLine("selected '" + Memento.SelectedChannel.Source.CurrentValueAsString + "', " + Memento.SelectedChannel.AllCameraAttributes.Count() + " attributes");
        }

        /// <summary>Prints the selected channel's camera attributes.</summary>
        private static void ListAttributes()
        {
            foreach (var attribute in SelectedChannel.AllCameraAttributes)
            {
                Console.WriteLine("  " + attribute.Tag + " = " + Format(attribute.CurrentValueAsObject) + (attribute.Access == AttributeAccess.ReadOnly ? " (read-only)" : string.Empty));
            }
        }

        /// <summary>Sets an attribute as the table's cell edit does (TableDataSource.SetValue and TableRowContent.SetValue).</summary>
        private static void SetAttribute(string path, string value)
        {
            var attribute = SelectedChannel.AllCameraAttributes.FirstOrDefault(candidate => candidate.Tag == path) ?? throw new ArgumentException("unknown attribute '" + path + "'");
            if (attribute.Access == AttributeAccess.ReadOnly)
            {
                Console.WriteLine(path + " is read-only");
                return;
            }

            using (new InstrumentUpdateLock(instrument))
            {
                var viewModelAttribute = ((IViewModelAttributeFactory)attribute).CreateViewModelAttribute(instrument, null);
                viewModelAttribute.CurrentValueAsObject = Convert.ChangeType(value, viewModelAttribute.ValueType, CultureInfo.InvariantCulture);
            }

            Console.WriteLine(path + " = " + Format(attribute.CurrentValueAsObject));
        }

        /// <summary>Polls n times at the poll interval and prints each frame's buffer number and first pixel.</summary>
        private static void Frames(int count)
        {
            for (int i = 0; i < count; i++)
            {
                Thread.Sleep((int)instrument.PollInterval);
                instrument.Poll();
                var imagePtr = SelectedChannel.ImagePtr.CurrentValue;
                var pixel = imagePtr == 0 ? "no image" : "pixel " + Marshal.ReadByte(new IntPtr(imagePtr));
                Console.WriteLine("frame: buffer " + factory.Drivers.Last().BufferNumber + ", " + pixel);
            }
        }

        /// <summary>Connects or disconnects a simulated camera and tells the device manager.</summary>
        private static void Connect(string name, bool connect)
        {
            var camera = factory.Cameras.FirstOrDefault(candidate => candidate.Name == name) ?? throw new ArgumentException("unknown camera '" + name + "'");
            if (camera.Connected == connect)
            {
                Console.WriteLine(name + " is " + (connect ? "connected" : "disconnected") + " already");
                return;
            }

            camera.Connected = connect;
            if (connect)
            {
                deviceManager.AddDevices(new[] { camera.DeviceInformation });
            }
            else
            {
                deviceManager.RemoveDevices(new[] { name });
            }

            Console.WriteLine(name + (connect ? " connected" : " disconnected"));
        }

        /// <summary>Prints the notifications not printed before.</summary>
        private static void PrintNewNotifications(HashSet<Notification> seen)
        {
            foreach (var notification in notifications.Where(seen.Add).ToList())
            {
                Console.WriteLine("notification: " + notification.Message);
            }
        }

        /// <summary>Formats a value with the invariant culture.</summary>
        private static string Format(object value) => Convert.ToString(value, CultureInfo.InvariantCulture);
    }
}
