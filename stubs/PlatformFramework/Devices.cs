// Stand-in for the host's device manager and device discovery: devices are added and removed by
// whoever starts the host, and each change is raised to the instruments.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using NationalInstruments.Core;

namespace NationalInstruments.InstrumentFramework
{
    /// <summary>Kind of device.</summary>
    public enum DeviceType
    {
        /// <summary>A camera.</summary>
        Camera,
    }

    /// <summary>How a device is connected.</summary>
    public enum DeviceConnectionMode
    {
        /// <summary>Plainly connected.</summary>
        Normal,
    }

    /// <summary>Whether a device is there.</summary>
    public enum DevicePresence
    {
        /// <summary>The device is there.</summary>
        Present,

        /// <summary>The device is gone.</summary>
        NotPresent,
    }

    /// <summary>Synchronization domain of a device.</summary>
    public struct SyncDomainInfo
    {
    }

    /// <summary>What a device can do.</summary>
    public interface IDeviceCapabilities
    {
        /// <summary>Gets the device name.</summary>
        string DeviceName { get; }

        /// <summary>Gets the sources (channels) of the device.</summary>
        IEnumerable<string> Sources { get; }
    }

    /// <summary>A device the device manager holds.</summary>
    public interface IDeviceInformation
    {
        /// <summary>Gets the device name.</summary>
        string Name { get; }

        /// <summary>Gets the source (channel) name.</summary>
        string Source { get; }

        /// <summary>Gets the kind of device.</summary>
        DeviceType DeviceType { get; }

        /// <summary>Gets the product identifier.</summary>
        int ProductIdentifier { get; }

        /// <summary>Gets the connection mode.</summary>
        DeviceConnectionMode DeviceConnectionMode { get; }

        /// <summary>Gets whether the device is there.</summary>
        DevicePresence DevicePresence { get; }
    }

    /// <summary>Description of a device to add.</summary>
    public class DeviceCreationInformation : IDeviceInformation, IDeviceCapabilities
    {
        /// <summary>Initializes a new instance of the <see cref="DeviceCreationInformation"/> class.</summary>
        public DeviceCreationInformation(
            IDeviceInformation parent,
            string name,
            IHelpSource helpSource,
            DeviceType deviceType,
            int productIdentifier,
            string source,
            string serialNumber,
            DeviceConnectionMode connectionMode,
            DevicePresence presence,
            SyncDomainInfo syncDomain)
        {
            Name = name;
            DeviceType = deviceType;
            ProductIdentifier = productIdentifier;
            Source = source;
            DeviceConnectionMode = connectionMode;
            DevicePresence = presence;
        }

        /// <inheritdoc />
        public string Name { get; }

        /// <inheritdoc />
        public DeviceType DeviceType { get; }

        /// <inheritdoc />
        public int ProductIdentifier { get; }

        /// <inheritdoc />
        public string Source { get; }

        /// <inheritdoc />
        public DeviceConnectionMode DeviceConnectionMode { get; }

        /// <inheritdoc />
        public DevicePresence DevicePresence { get; }

        string IDeviceCapabilities.DeviceName => Name;

        IEnumerable<string> IDeviceCapabilities.Sources => new[] { Source };
    }

    /// <summary>The devices of a device manager.</summary>
    public sealed class DeviceCollection : IEnumerable<IDeviceInformation>
    {
        private readonly List<IDeviceInformation> devices = new List<IDeviceInformation>();

        /// <summary>Returns whether a device has the name.</summary>
        public bool Contains(string name) => devices.Any(device => device.Name == name);

        /// <inheritdoc />
        public IEnumerator<IDeviceInformation> GetEnumerator() => devices.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        internal void Add(IDeviceInformation device) => devices.Add(device);

        internal int RemoveAll(Predicate<IDeviceInformation> match) => devices.RemoveAll(match);
    }

    /// <summary>Holds the devices and raises their arrival and removal.</summary>
    public interface IDeviceManager
    {
        /// <summary>Raised with the names of the devices that arrived or were removed.</summary>
        event Action<IEnumerable<string>> DevicesChanged;

        /// <summary>Gets the devices.</summary>
        DeviceCollection Devices { get; }

        /// <summary>Gets the sources of the present devices.</summary>
        IEnumerable<string> Sources { get; }

        /// <summary>Adds devices and raises their arrival.</summary>
        void AddDevices(IEnumerable<DeviceCreationInformation> devices);

        /// <summary>Returns the first present device of the type, or null.</summary>
        IDeviceInformation FirstOrDefault(DeviceType deviceType);
    }

    /// <summary>The host's device manager.</summary>
    public class DeviceManager : IDeviceManager
    {
        /// <inheritdoc />
        public event Action<IEnumerable<string>> DevicesChanged;

        /// <inheritdoc />
        public DeviceCollection Devices { get; } = new DeviceCollection();

        /// <inheritdoc />
        public IEnumerable<string> Sources => Devices.Where(device => device.DevicePresence == DevicePresence.Present).Select(device => device.Source);

        /// <inheritdoc />
        public void AddDevices(IEnumerable<DeviceCreationInformation> devices)
        {
            var added = devices.ToList();
            added.ForEach(Devices.Add);
            DevicesChanged?.Invoke(added.Select(device => device.Name).ToList());
        }

        /// <summary>Removes the devices of the sources and raises their removal.</summary>
        public void RemoveDevices(IEnumerable<string> sources)
        {
            var removed = Devices.Where(device => sources.Contains(device.Source)).ToList();
            Devices.RemoveAll(removed.Contains);
            DevicesChanged?.Invoke(removed.Select(device => device.Name).ToList());
        }

        /// <inheritdoc />
        public IDeviceInformation FirstOrDefault(DeviceType deviceType)
        {
            return Devices.FirstOrDefault(device => device.DeviceType == deviceType && device.DevicePresence == DevicePresence.Present);
        }
    }

    /// <summary>The capabilities of all devices of a device manager.</summary>
    public class BaseCompositeDeviceCapabilities<TDeviceCapabilities>
        where TDeviceCapabilities : IDeviceCapabilities
    {
        private readonly IDeviceManager deviceManager;

        /// <summary>Initializes a new instance of the <see cref="BaseCompositeDeviceCapabilities{TDeviceCapabilities}"/> class.</summary>
        public BaseCompositeDeviceCapabilities(IDeviceManager deviceManager)
        {
            this.deviceManager = deviceManager;
        }

        /// <summary>Gets the sources of the present devices.</summary>
        public IEnumerable<string> Sources => deviceManager.Sources;

        /// <summary>Returns the capabilities of the device of the source.</summary>
        public TDeviceCapabilities CapabilitiesForSource(string source)
        {
            return deviceManager.Devices.OfType<TDeviceCapabilities>().First(capabilities => capabilities.Sources.Contains(source));
        }
    }

    /// <summary>Decides whether and how a device discovery event updates an instrument.</summary>
    public interface IDeviceDiscoveryNotificationFilter
    {
        /// <summary>Returns whether the instrument hears of the event.</summary>
        bool ShouldNotify(IEnumerable<string> deviceNames);

        /// <summary>Returns how the hardware is updated after the event.</summary>
        UpdateBehavior GetUpdateBehavior(IEnumerable<string> deviceNames);
    }

    /// <summary>A filter made of two delegates.</summary>
    public class DeviceDiscoveryNotificationFilter : IDeviceDiscoveryNotificationFilter
    {
        private readonly Func<IEnumerable<string>, bool> shouldNotify;
        private readonly Func<IEnumerable<string>, UpdateBehavior> updateBehavior;

        /// <summary>Initializes a new instance of the <see cref="DeviceDiscoveryNotificationFilter"/> class.</summary>
        public DeviceDiscoveryNotificationFilter(Func<IEnumerable<string>, bool> shouldNotify, Func<IEnumerable<string>, UpdateBehavior> updateBehavior)
        {
            this.shouldNotify = shouldNotify;
            this.updateBehavior = updateBehavior;
        }

        /// <inheritdoc />
        public bool ShouldNotify(IEnumerable<string> deviceNames) => shouldNotify(deviceNames);

        /// <inheritdoc />
        public UpdateBehavior GetUpdateBehavior(IEnumerable<string> deviceNames) => updateBehavior(deviceNames);
    }

    /// <summary>Hears of device arrivals and removals.</summary>
    public interface IDeviceDiscoveryObserver
    {
        /// <summary>Called after devices arrived or were removed.</summary>
        void OnDevicesChanged();
    }
}
