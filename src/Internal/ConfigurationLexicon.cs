/*
 * Gives the base configuration lexicon "Camera" as the instrument category key and adds nothing
 * else.
 */
using NationalInstruments.InstrumentFramework.Configuration;

namespace NationalInstruments.InstrumentFramework.Camera.Internal
{
    internal sealed class ConfigurationLexicon : BaseConfigurationLexicon
    {
        private const string InstrumentCategoryKey = "Camera";

        public override string InstrumentCategory
        {
            get { return InstrumentCategoryKey; }
        }
    }
}
