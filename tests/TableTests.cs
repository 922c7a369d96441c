using System.Linq;
using NationalInstruments.Controls;
using NationalInstruments.Controls.Tables.Model;
using NationalInstruments.InstrumentFramework.Camera.Internal;
using Xunit;

namespace Camera.Tests
{
    public class TableTests
    {
        /// <summary>
        /// xUnit constructs this class for each test, so every test gets a fresh host, instrument
        /// and data source.
        /// </summary>
        private readonly TestHost host = new TestHost("cam0", "cam1");
        private readonly Instrument instrument;
        private readonly Channel channel;
        private readonly TableDataSource dataSource = new TableDataSource();

        public TableTests()
        {
            instrument = host.CreateInstrument();
            channel = TestHost.Select(instrument, "cam0");
            // The data source is initialized against a recording view model over the instrument,
            // with cam0 already selected.
            dataSource.Init(new RecordingViewModel(instrument));
        }

        /// <summary>
        /// Parent paths such as "Acquisition" appear once, before their children, in the order
        /// attributes were first seen: ten rows in all.
        /// </summary>
        [Fact]
        public void ParentRowsAreMadeOnceEachInInsertionOrder()
        {
            channel.CreateTableRowViewModels(instrument, dataSource);

            Assert.Equal(
                new[] { "Acquisition", "Acquisition::Image", "Acquisition::Image::Width", "Acquisition::Image::Height", "Acquisition::Image::Pattern", "Acquisition::Exposure", "Acquisition::Exposure::Gain", "Information", "Information::Device", "Information::Device::FrameCount" },
                dataSource.TableRowsContent.Select(row => row.GetValue(dataSource.PathColumn).ToString()));
        }

        /// <summary>
        /// SetValue returns the indices of rows it changed; a read-only row or unconvertible text
        /// returns none and keeps the value, so width stays 32 after "wide" and FrameCount stays 0.
        /// </summary>
        [Fact]
        public void EditsConvertTextAndAreRefusedForReadOnlyRowsOrUnconvertibleText()
        {
            channel.CreateTableRowViewModels(instrument, dataSource);
            var rows = dataSource.TableRowsContent.Cast<TableRowContent>().ToList();
            int width = rows.FindIndex(row => row.CameraAttribute?.Tag == "Acquisition::Image::Width");
            int frameCount = rows.FindIndex(row => row.CameraAttribute?.Tag == "Information::Device::FrameCount");

            Assert.Equal(new[] { width }, dataSource.SetValue(new[] { new DataRowRange(width, width) }, dataSource.AttributeColumn, "32"));
            Assert.Empty(dataSource.SetValue(new[] { new DataRowRange(frameCount, frameCount) }, dataSource.AttributeColumn, "5"));
            Assert.Empty(dataSource.SetValue(new[] { new DataRowRange(width, width) }, dataSource.AttributeColumn, "wide"));
            // Row 0 is the "Acquisition" parent row, which has no editable attribute cell.
            Assert.False(rows[0].IsEditable(dataSource.AttributeColumn));
            Assert.Equal(32L, rows[width].CameraAttribute.CurrentValueAsObject);
            Assert.Equal(0L, rows[frameCount].CameraAttribute.CurrentValueAsObject);
        }

        [Fact]
        public void EnumCellsOfferOnlyEnabledValues()
        {
            // The display name is stored before cam0 is removed; the removed camera must not be
            // offered, leaving cam1 and the no-camera entry.
            instrument.Memento.SelectedCameraDisplayName = channel.Source.CurrentValueAsString;
            host.DeviceManager.RemoveDevices(new[] { "cam0" });
            var selector = channel.Source.CreateEnumViewModelAttribute(instrument, null, "Selected camera", EnumControlType.Combo, null);

            var row = new TableRowContent(new TableRowViewModel(selector), dataSource, null);

            Assert.Equal(new[] { "Model cam1 : cam1", "No Camera Display" }, row.AvailableValues(dataSource.AttributeColumn));
        }

        [Fact]
        public void FilterMatchesAnyCellTextWithoutRegardToCase()
        {
            var viewModel = new TableViewModel(dataSource);
            channel.CreateTableRowViewModels(instrument, dataSource);

            // "grad" matches "Gradient" regardless of case.
            viewModel.FilterByValue("grad");
            Assert.Equal("Gradient", viewModel.VisibleRows.Single().GetValue(dataSource.AttributeColumn));

            // A null filter shows all ten rows again.
            viewModel.FilterByValue(null);
            Assert.Equal(10, viewModel.VisibleRows.Count());
        }
    }
}
