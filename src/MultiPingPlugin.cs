/*
 * Supplies the options and entry point for a scanner that pings one address several times and
 * combines the replies into a single result. The plugin loads MultiPingOptions from a loader,
 * builds a MultiPingScanner from them, and offers one editor for them. The options add three
 * settings to the inherited response-time settings, read with defaults and saved under the same
 * keys after the base settings are written.
 */
using System.Collections.Generic;
using Sysavik.NetViewer.Plugins.API;

namespace Sysavik.NetViewer.Plugins.ICMP
{
    public class MultiPingOptions : ResponseTimeOptions
    {
        public int RequestCount { get; set; }
        public int ResponseCount { get; set; }
        public int RequestDelayMs { get; set; }

        public MultiPingOptions(IOptionsLoader loader)
            : base(loader)
        {
            // Sets the inherited CheckCount after the base constructor has loaded it.
            CheckCount = 0;
            // The defaults are 3 requests, 1 required reply and a 500 ms delay. They are not
            // range-checked here; the scanner clamps them when it runs.
            RequestCount = loader.GetIntDef("RequestCount", 3);
            ResponseCount = loader.GetIntDef("ResponseCount", 1);
            RequestDelayMs = loader.GetIntDef("RequestDelay", 500);
        }

        /// <summary>
        /// Writes the base settings first, then the three extra keys, using the same names the
        /// constructor reads.
        /// </summary>
        public override void Save(IOptionsWriter writer)
        {
            base.Save(writer);
            writer.SetInt("RequestCount", RequestCount);
            writer.SetInt("ResponseCount", ResponseCount);
            writer.SetInt("RequestDelay", RequestDelayMs);
        }
    }

    public class MultiPingPlugin : Plugin
    {
        public override string Name
        {
            get { return "MultiPing"; }
        }

        public override ScannerOptions LoadOptions(IOptionsLoader loader)
        {
            return new MultiPingOptions(loader);
        }

        public override Scanner CreateScanner(string address, Login login, Dictionary<string, string> attributes,
            ScannerOptions options, ScanCompletedCallback callback, object userObject)
        {
            // The cast requires options produced by LoadOptions; any other ScannerOptions type
            // throws InvalidCastException.
            return new MultiPingScanner(address, (MultiPingOptions)options, callback, userObject);
        }

        public override IEnumerable<IPluginEditor> GetEditors()
        {
            yield return new MultiPingPluginEditor();
        }
    }
}
