/*
 * Exercises the camera instrument's runtime rules against simulated cameras: when values move
 * between the channel and the driver, how failures surface as notifications, how each camera keeps
 * its configuration, how device removal is filtered, and how Cancel ends an acquisition. Each test
 * builds its own TestHost, so no drivers, devices or notifications are shared.
 */
using System.Linq;
using NationalInstruments.InstrumentFramework;
using NationalInstruments.InstrumentFramework.Camera.Internal;
using Xunit;

namespace Camera.Tests
{
    public class RuleTests
    {
        /// <summary>
        /// In these tests a query reads back 64 for this attribute, which tells driver values apart
        /// from values set locally.
        /// </summary>
        private const string Width = "Acquisition::Image::Width";

        [Fact]
        public void AMissingCameraIsNeitherQueriedNorConfigured()
        {
            var host = new TestHost("cam0");
            var instrument = host.CreateInstrument();
            var channel = TestHost.Select(instrument, "cam0");
            var width = TestHost.Attribute(channel, Width);
            var supported = channel.SupportedSources.CurrentValue;
            // With no supported sources, setting 16 and then querying leaves 16 in place, and once
            // the sources are restored the query returns 64, so the 16 never reached the driver.
            channel.SupportedSources.CurrentValue = new string[0];

            TestHost.Set(instrument, width, 16L);
            channel.Query(host.Driver);
            Assert.Equal(16L, width.CurrentValueAsObject);

            channel.SupportedSources.CurrentValue = supported;
            channel.Query(host.Driver);
            Assert.Equal(64L, width.CurrentValueAsObject);
        }

        [Fact]
        public void QueriesWaitUntilTheOperationsHaveConfiguredTheDriver()
        {
            var host = new TestHost("cam0");
            var instrument = host.CreateInstrument();
            var width = TestHost.Attribute(TestHost.Select(instrument, "cam0"), Width);
            // This operations object has not yet configured the driver, so its query must leave
            // the locally set 10 untouched.
            var operations = new InstrumentOperations(host.Factory, host.Driver, host.Notifications);
            width.CurrentValueAsObject = 10L;

            operations.QueryConfiguration(instrument.Memento);
            Assert.Equal(10L, width.CurrentValueAsObject);

            operations.UpdateConfiguration(instrument.Memento, new UpdateInformation(UpdateBehavior.RespectHardwareProperty, new IAttribute[0]));
            // A query replaces 10 with the driver's 64 only after the configuration update and a
            // pass through the hardware update with an empty action.
            instrument.UpdateHardwareWithAction(new UpdateAction(() => { }, UpdateBehavior.DoNothing));
            instrument.InstrumentOperations.QueryConfiguration(instrument.Memento);
            Assert.Equal(64L, width.CurrentValueAsObject);
        }

        [Fact]
        public void AFailedConnectionRaisesTheDriversMessageUntilTheNextChannel()
        {
            var host = new TestHost("cam0", "cam1");
            var instrument = host.CreateInstrument();
            host.Camera("cam1").Connected = false;

            TestHost.Select(instrument, "cam1");
            Assert.Equal("Camera cam1 is not connected.", host.Notifications.Single(n => n.Identifier == NotificationIdentifier.ConnectionFailed).Message);

            // Selecting a connected camera leaves the collection empty, not just free of the
            // connection failure.
            TestHost.Select(instrument, "cam0");
            Assert.Empty(host.Notifications);
        }

        [Fact]
        public void EachCameraGetsBackItsOwnLastConfiguration()
        {
            var host = new TestHost("cam0", "cam1");
            var instrument = host.CreateInstrument();
            TestHost.Select(instrument, "cam0");
            // The same memento object stays in use across channel switches, so it is read again
            // after each selection.
            var memento = instrument.Memento;
            memento.Configuration.CurrentValue = "{ \"Acquisition::Image::Width\": 24 }";

            TestHost.Select(instrument, "cam1");
            // cam1 starts with an empty configuration and a width of 64, while switching back to
            // cam0 restores the 24 stored before leaving it.
            Assert.Equal(string.Empty, memento.Configuration.CurrentValue);
            Assert.Equal(64L, TestHost.Attribute(memento.SelectedChannel, Width).CurrentValueAsObject);

            var channel = TestHost.Select(instrument, "cam0");
            Assert.Equal(24L, TestHost.Attribute(channel, Width).CurrentValueAsObject);
        }

        [Fact]
        public void AnUnreadableConfigurationFailsTheConnection()
        {
            var host = new TestHost("cam0", "cam1");
            var instrument = host.CreateInstrument();
            TestHost.Select(instrument, "cam0");
            // The bad text only has an effect when cam0 is selected again, which leaves its
            // channel with no attributes and one notification.
            instrument.Memento.Configuration.CurrentValue = "not a configuration";
            TestHost.Select(instrument, "cam1");

            var channel = TestHost.Select(instrument, "cam0");

            Assert.Empty(channel.AllCameraAttributes);
            Assert.StartsWith("The camera configuration cannot be read", host.Notifications.Single().Message);
        }

        [Fact]
        public void DiscoveryUpdatesUnlessTheSelectedCameraIsGone()
        {
            var host = new TestHost("cam0", "cam1");
            var instrument = host.CreateInstrument();
            var memento = instrument.Memento;
            var filter = memento.NotificationFilter;
            Assert.Equal(UpdateBehavior.UpdateRequestedChannelsAndSynchronizedAttributes, filter.GetUpdateBehavior(new string[0]));

            var channel = TestHost.Select(instrument, "cam0");
            host.DeviceManager.RemoveDevices(new[] { "cam1" });

            // cam1 is not selected, so its removal gets the normal update behavior, with no tree
            // rebuild and no forced refresh, and it simply drops out of the source list; the
            // filter sees the "Model "-prefixed device names.
            Assert.True(filter.ShouldNotify(new[] { "Model cam1" }));
            Assert.Equal(UpdateBehavior.UpdateRequestedChannelsAndSynchronizedAttributes, filter.GetUpdateBehavior(new[] { "Model cam1" }));
            Assert.False(channel.UpdateAttributeTree || memento.ForceCameraRefresh);
            Assert.DoesNotContain(channel.Source.SupportedEnumValueInformationPairs, pair => pair.Key == "cam1");
        }

        [Fact]
        public void CancelAbortsTheAcquisition()
        {
            var host = new TestHost("cam0");
            var instrument = host.CreateInstrument();
            TestHost.Select(instrument, "cam0");
            instrument.Start();

            instrument.Cancel();

            // After Cancel the driver has no frame to read, and polling the instrument throws.
            Assert.False(host.Driver.TryRead(out _, out _));
            Assert.Throws<System.InvalidOperationException>(() => instrument.Poll());
        }
    }
}
