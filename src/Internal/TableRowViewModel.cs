namespace NationalInstruments.InstrumentFramework.Camera.Internal
{
    /// <summary>
    /// Encapsulates an attribute view model to manage and send events to views.
    /// </summary>
    internal sealed class TableRowViewModel : ITableRowViewModel
    {
        public TableRowViewModel(IViewModelAttribute viewModelAttribute)
        {
            // The row view model only carries the attribute; all of the row's table state lives in
            // TableRowContent.
            ViewModelAttribute = viewModelAttribute;
        }

        public IViewModelAttribute ViewModelAttribute { get; }
    }
}
