using System.Collections.Generic;
using NationalInstruments.InstrumentFramework.Camera.Internal;

namespace NationalInstruments.InstrumentFramework.Camera
{
    /// <summary>
    /// Connects plugin API to a Camera Driver Framework.
    /// Driver framework contains code for interacting with the camera.
    /// </summary>
    public interface IDriverOperations : NationalInstruments.InstrumentFramework.IDriverOperations
    {
        /// <summary>
        /// Opens a session and configures the camera for image acquisition.
        /// </summary>
        /// <param name="cameraName">name of the camera</param>
        /// <param name="configuration">configuration file</param>
        void OpenSession(string cameraName, string configuration);

        /// <summary>
        /// Closes an open camera session.
        /// </summary>
        void CloseSession();

        /// <summary>
        /// Tries to grab an image.
        /// </summary>
        /// <param name="image">returns the image if grabbing image was success</param>
        /// <param name="bufferNumber">returned buffer number</param>
        /// <returns>true if the capture was success; otherwise, false.</returns>
        bool TryRead(out nint image, out uint  bufferNumber);

        /// <summary>
        /// Creates a list of all camera attributes.
        /// </summary>
        /// <returns>returns <see cref="IList{IDriverAttribute}"/></returns>
        IList<IDriverAttribute> CreateAllCameraAttributes();

        /// <summary>
        /// Updates the enable state of a camera attribute.
        /// </summary>
        /// <param name="cameraAttribute">camera attribute to be enabled.</param>
        void UpdateEnabledState(IDriverAttribute cameraAttribute);

        /// <summary>
        /// Saves the camera attribute's current values to file.
        /// </summary>
        /// <param name="filePath">path of the configuration file</param>
        void SaveConfiguration(string filePath);

        /// <summary>
        /// Loads the camera attribute's current values to file.
        /// </summary>
        /// <param name="filePath">path of the configuration file</param>
        void LoadConfiguration(string filePath);
    }
}
