// Stand-in for the host framework's help sources and resource helpers.
using System;
using NationalInstruments.Core;

namespace NationalInstruments.InstrumentFramework
{
    /// <summary>
    /// A help source with no content.
    /// </summary>
    public class HelpSource : IHelpSource
    {
        /// <inheritdoc />
        public string Domain => string.Empty;

        /// <inheritdoc />
        public string Identifier => string.Empty;

        /// <inheritdoc />
        public IHelpSource Clone()
        {
            return new HelpSource();
        }
    }

    /// <summary>
    /// Builds addresses of resources in an assembly.
    /// </summary>
    public static class ResourceHelpers
    {
        /// <summary>
        /// Returns the pack address of a resource of the type's assembly.
        /// </summary>
        public static Uri MakeResourceUri(Type type, string name)
        {
            return new Uri("pack://application:,,,/" + type.Assembly.GetName().Name + ";component/" + name);
        }
    }
}
