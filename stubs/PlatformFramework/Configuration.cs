// Stand-in for the host framework's configuration lexicon: the channel list as JSON under the
// instrument's category.
using System.Collections.Generic;
using System.Linq;
using NationalInstruments.InstrumentFramework.Converters;
using Newtonsoft.Json.Linq;

namespace NationalInstruments.InstrumentFramework.Converters
{
    /// <summary>Base of lexicons.</summary>
    public abstract class BaseLexicon
    {
        /// <summary>An empty JSON object.</summary>
        public const string EmptyJsonString = "{}";
    }
}

namespace NationalInstruments.InstrumentFramework
{
    /// <summary>Converts an instrument's configuration to and from JSON.</summary>
    public interface IConfigurationLexicon
    {
        /// <summary>Gets the key of the channel list.</summary>
        string Channels { get; }

        /// <summary>Writes or reads the channels under the key of the instrument's category.</summary>
        void ExchangeConfiguration<T>(JContainer container, string key, IList<T> channels, bool export, IChannelQueueManager channelQueueManager)
            where T : IChannel;
    }
}

namespace NationalInstruments.InstrumentFramework.Configuration
{
    /// <summary>Manages the sources of attributes.</summary>
    public interface IAttributeSourceManager
    {
    }

    /// <summary>
    /// The base of lexicons: an import removes the given channels and creates one for each saved
    /// source through the channel queue manager.
    /// </summary>
    public abstract class BaseConfigurationLexicon : BaseLexicon, IConfigurationLexicon
    {
        /// <summary>Gets the category the instrument's configuration goes under.</summary>
        public abstract string InstrumentCategory { get; }

        /// <inheritdoc />
        public string Channels => "Channels";

        /// <inheritdoc />
        public void ExchangeConfiguration<T>(JContainer container, string key, IList<T> channels, bool export, IChannelQueueManager channelQueueManager)
            where T : IChannel
        {
            if (export)
            {
                container[InstrumentCategory] = new JObject { [key] = new JArray(channels.Select(ExportChannel)) };
                return;
            }

            if (!(container[InstrumentCategory]?[key] is JArray saved))
            {
                return;
            }

            channels.ToList().ForEach(channel => channelQueueManager.RemoveChannel(channel));
            foreach (var item in saved.OfType<JObject>())
            {
                (channelQueueManager.AddChannel((string)item["Source"]) as IHardwareChannel)?.ExchangeConfiguration(this, item, false);
            }
        }

        private JObject ExportChannel<T>(T channel)
            where T : IChannel
        {
            var item = new JObject { ["Name"] = channel.Name, ["Alias"] = channel.Alias, ["Source"] = channel.Source.CurrentValue };
            (channel as IHardwareChannel)?.ExchangeConfiguration(this, item, true);
            return item;
        }
    }
}
