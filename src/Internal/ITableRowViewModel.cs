using NationalInstruments;

namespace NationalInstruments.InstrumentFramework.Camera.Internal
{
    /// <summary>
    /// Provides information about a View-Model.
    /// </summary>
    public interface ITableRowViewModel
    {
        /// <summary>
        /// Gets an <see cref="IViewModelAttribute"/> that describes the underlying View-Model.
        /// </summary>
        IViewModelAttribute ViewModelAttribute { get; }
    }
}
