/*
 * Exercises the camera instrument end to end against simulated cameras. Each test builds its own
 * TestHost with named cameras, creates an instrument and picks a camera channel through
 * TestHost.Select. It then checks the channel's source list and camera attributes, acquisition,
 * configuration files, refresh, disconnection and saving a document. Values travel from the
 * simulated camera through its driver into the channel's attributes and back, so assertions read
 * either the attributes, the driver (host.Driver) or the files it writes. The source key "
 * !FirstSource" is the no-camera entry, labelled "No Camera Display".
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using NationalInstruments.Core;
using NationalInstruments.InstrumentFramework;
using NationalInstruments.InstrumentFramework.Camera.Internal;
using NationalInstruments.InstrumentFramework.Camera.SourceModel;
using NationalInstruments.InstrumentFramework.Document.SourceModel;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Camera.Tests
{
    public class CameraJobTests
    {
        /// <summary>
        /// Attribute paths as the simulated cameras define them; Gain defaults to 1.0 (range 0.1 to
        /// 8) and Width to 64 (range 1 to 1024), values the assertions below rely on.
        /// </summary>
        private const string Gain = "Acquisition::Exposure::Gain";
        private const string Width = "Acquisition::Image::Width";

        [Fact]
        public void CameraListShowsDeviceAndCameraNoCameraAndMissingEntries()
        {
            var host = new TestHost("cam0", "cam1");
            var channel = TestHost.Select(host.CreateInstrument(), "cam0");

            var entries = channel.Source.SupportedEnumValueInformationPairs.ToDictionary(pair => pair.Key, pair => pair.Value.ValueAsString);

            // A present camera is listed by its device model and camera name joined by " : ".
            Assert.Equal("Model cam0 : cam0", entries["cam0"]);
            Assert.Equal("Model cam1 : cam1", entries["cam1"]);
            Assert.Equal("No Camera Display", entries["  !FirstSource"]);
            // A name with no camera behind it still gets an entry, with "(Missing)" in place of
            // the model.
            Assert.Equal("(Missing) : cam9", channel.GetEnumValueForSource("cam9", false, 0).ValueAsString);
        }

        [Fact]
        public void SelectingACameraRecreatesTheChannelAndNoCameraEmptiesIt()
        {
            var host = new TestHost("cam0", "cam1");
            var instrument = host.CreateInstrument();
            var first = TestHost.Select(instrument, "cam0");

            var second = TestHost.Select(instrument, "cam1");
            // Choosing another camera yields a new channel object rather than reusing the old one.
            Assert.NotSame(first, second);
            // Five is the number of simulated camera attributes: Width, Height, Pattern, Gain and
            // FrameCount.
            Assert.Equal(5, second.AllCameraAttributes.Count());

            var none = TestHost.Select(instrument, "  !FirstSource");
            Assert.Empty(none.AllCameraAttributes);
            // With no camera chosen the driver has no open session, so its Session check throws
            // before any file is written.
            Assert.Throws<InvalidOperationException>(() => host.Driver.SaveConfiguration(string.Empty));
        }

        [Fact]
        public void ChangedAttributesReachTheCameraAndImmediateOnesRequeryWhileRunning()
        {
            var host = new TestHost("cam0");
            var instrument = host.CreateInstrument();
            var channel = TestHost.Select(instrument, "cam0");
            var width = TestHost.Attribute(channel, Width);

            TestHost.Set(instrument, width, "32");
            // Assigning the attribute directly changes only the local value; the query reads the
            // camera's 32 back over the 10.
            width.CurrentValueAsObject = 10L;
            instrument.InstrumentOperations.QueryConfiguration(instrument.Memento);
            Assert.Equal(32L, width.CurrentValueAsObject);

            instrument.Start();
            instrument.Poll();
            var frameCount = TestHost.Attribute(channel, "Information::Device::FrameCount");
            // The camera's FrameCount is already 1 after this poll, but the attribute is not
            // requeried by polling, so it still shows 0.
            Assert.Equal(0L, frameCount.CurrentValueAsObject);
            TestHost.Set(instrument, TestHost.Attribute(channel, Gain), 2.0);
            // Gain is not size-like, so it updates immediately even while acquiring, and that
            // write requeries the channel, bringing FrameCount up to the camera's 1.
            Assert.Equal(1L, frameCount.CurrentValueAsObject);
        }

        [Fact]
        public void AcquisitionReadsFramesIntoImagePtrAndRestoresAccessOnStop()
        {
            var host = new TestHost("cam0");
            var instrument = host.CreateInstrument();
            var channel = TestHost.Select(instrument, "cam0");
            // Changes is read as the attribute collections the view model is told of after each
            // hardware update.
            var viewModel = new RecordingViewModel(instrument);

            instrument.Start();
            // While acquiring, the source and size-like attributes such as Width are marked
            // read-only by the driver's UpdateEnabledState.
            Assert.Equal(AttributeAccess.ReadOnly, channel.Source.Access);
            Assert.Equal(AttributeAccess.ReadOnly, TestHost.Attribute(channel, Width).Access);
            instrument.Poll();
            instrument.Poll();
            Assert.Equal(30d, instrument.PollInterval);
            // Two polls read two frames, so the buffer number is 2.
            Assert.Equal(2u, host.Driver.BufferNumber);
            // Traced through the simulated frame: the first pixel of a Gradient frame has column
            // and row 0, so with buffer number 2 and gain 1.0 it is (0 + 2) * 1.0 % 256 = 2.
            Assert.Equal(2, Marshal.ReadByte(new IntPtr(channel.ImagePtr.CurrentValue)));
            // Each of the two polls reported the image pointer as changed.
            Assert.Equal(2, viewModel.Changes.Count(changed => changed.Contains(channel.ImagePtr)));

            instrument.Stop();
            // After Stop the driver no longer acquires, so UpdateEnabledState restores read-write
            // access.
            Assert.Equal(AttributeAccess.ReadWrite, channel.Source.Access);
            Assert.Equal(AttributeAccess.ReadWrite, TestHost.Attribute(channel, Width).Access);
        }

        [Fact]
        public void LoadConfigurationReadsTheChosenFileAndCancelChangesNothing()
        {
            var host = new TestHost("cam0");
            var instrument = host.CreateInstrument();
            var gain = TestHost.Attribute(TestHost.Select(instrument, "cam0"), Gain);
            var file = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".icd");
            File.WriteAllText(file, "{ \"" + Gain + "\": 4.5 }");
            Action load = () => instrument.UpdateHardwareWithAction(new UpdateAction(instrument.LoadConfiguration, UpdateBehavior.UpdateAll));

            // A null answer stands for a cancelled file dialog; Gain keeps its default 1.0.
            InstrumentHost.DialogAnswer.Answer(null);
            load();
            Assert.Equal(1.0, gain.CurrentValueAsObject);

            InstrumentHost.DialogAnswer.Answer(file);
            // The chosen file's 4.5 passes the Gain range check and is applied to the camera, then
            // read back into the attribute.
            load();
            Assert.Equal(4.5, gain.CurrentValueAsObject);
        }

        [Fact]
        public void SaveConfigurationWritesTheCamerasOwnFile()
        {
            var host = new TestHost("cam0");
            var instrument = host.CreateInstrument();
            TestHost.Set(instrument, TestHost.Attribute(TestHost.Select(instrument, "cam0"), Gain), 3.5);

            // With no path given, the driver writes the camera's own file, named after the camera,
            // into the host's data folder as a JSON object keyed by attribute path.
            instrument.SaveConfiguration();

            Assert.Equal(3.5, (double)JObject.Parse(File.ReadAllText(Path.Combine(host.DataFolder, "cam0.icd")))[Gain]);
        }

        [Fact]
        public void RefreshAddsTheDefaultCameraThenRequeriesThenFlagsARebuild()
        {
            var host = new TestHost("cam0", "cam1");
            var instrument = host.CreateInstrument();
            Action refresh = () => instrument.UpdateHardwareWithAction(new UpdateAction(instrument.RefreshAttributes, UpdateBehavior.RespectHardwareProperty));

            // With no channel selected yet, refresh selects the first camera.
            refresh();
            var channel = instrument.Memento.SelectedChannel;
            Assert.Equal("cam0", channel.Source.CurrentValue);

            var width = TestHost.Attribute(channel, Width);
            width.CurrentValueAsObject = 10L;
            // A second refresh requeries the camera, so Width returns from the local 10 to the
            // camera's default 64.
            refresh();
            Assert.Equal(64L, width.CurrentValueAsObject);

            channel = TestHost.Select(instrument, "  !FirstSource");
            var viewModel = new RecordingViewModel(instrument);
            instrument.Memento.ForceCameraRefresh = false;
            channel.UpdateAttributeTree = false;
            // With the no-camera entry selected, refresh flags the attribute tree and the camera
            // list for a rebuild and reports one change, which includes the source attribute.
            refresh();
            Assert.True(channel.UpdateAttributeTree && instrument.Memento.ForceCameraRefresh);
            Assert.Contains(channel.Source, viewModel.Changes.Single());
        }

        [Fact]
        public void SelectedCameraDisappearingDropsItsAttributesAndKeepsItsSavedName()
        {
            var host = new TestHost("cam0", "cam1");
            var instrument = host.CreateInstrument();
            var channel = TestHost.Select(instrument, "cam0");
            var memento = instrument.Memento;
            memento.SelectedCameraDisplayName = channel.Source.CurrentValueAsString;
            channel.UpdateAttributeTree = false;

            // The camera is both disconnected in the simulation and removed from the device
            // manager, as an unplugged device would be.
            host.Camera("cam0").Connected = false;
            host.DeviceManager.RemoveDevices(new[] { "cam0" });

            Assert.Empty(channel.AllCameraAttributes);
            Assert.True(channel.UpdateAttributeTree && memento.ForceCameraRefresh);
            // The saved display name keeps the camera shown as selected even though it is gone.
            Assert.Equal("Model cam0 : cam0", channel.Source.CurrentValueAsString);
            // The vanished camera stays in the list but is disabled.
            Assert.False(channel.Source.SupportedEnumValueInformationPairs.Single(pair => pair.Key == "cam0").Value.Enabled);
            // Further notifications for the removed device's model are filtered out.
            Assert.Equal(UpdateBehavior.DoNothing, memento.NotificationFilter.GetUpdateBehavior(new[] { "Model cam0" }));
        }

        [Fact]
        public void ReopenedDocumentSelectsTheSavedCameraAgain()
        {
            var host = new TestHost("cam0", "cam1");
            var path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".config");
            var document = (TaskDocument)new TaskDocumentType().CreateDocument(null);
            document.Instrument = host.CreateInstrument();
            TestHost.Select((Instrument)document.Instrument, "cam1");
            document.Save(path);

            var reopened = (TaskDocument)new TaskDocumentType().CreateDocument(null);
            var instrument = host.CreateInstrument();
            reopened.Instrument = instrument;
            reopened.Open(path);

            // The saved document stores the chosen source under Camera, Channels, first entry.
            Assert.Equal("cam1", (string)JObject.Parse(File.ReadAllText(path))["Camera"]["Channels"][0]["Source"]);
            Assert.Equal("cam1", instrument.Memento.SelectedChannel.Source.CurrentValue);
            // Reselecting the saved camera on open also recreates its attributes.
            Assert.NotEmpty(instrument.Memento.SelectedChannel.AllCameraAttributes);
        }
    }
}
