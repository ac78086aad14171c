/*
 * WPF control that moves the timeout, request count, required replies and delay between a
 * MultiPingOptions object and four input fields. Init fills the fields from the options, and Apply
 * writes the field values back unchanged. Range limits are applied later by the scanner.
 */
using System.Windows.Controls;
using Sysavik.NetViewer.Plugins.API;

namespace Sysavik.NetViewer.Plugins.ICMP
{
    /// <summary>
    /// Interaction logic for MultiPingPluginEditor.xaml
    /// </summary>
    public partial class MultiPingPluginEditor : UserControl, IPluginEditor
    {
        public MultiPingPluginEditor()
        {
            InitializeComponent();
        }

        public void Init(ScannerOptions options)
        {
            // Both Init and Apply cast, so they only accept options created by
            // MultiPingPlugin.LoadOptions.
            MultiPingOptions pingOptions = (MultiPingOptions)options;
            edTimeout.Value = pingOptions.TimeoutSec;
            edCount.Value = pingOptions.RequestCount;
            edResponse.Value = pingOptions.ResponseCount;
            edDelay.Value = pingOptions.RequestDelayMs;
        }

        public void Apply(ScannerOptions options)
        {
            MultiPingOptions pingOptions = (MultiPingOptions)options;
            pingOptions.TimeoutSec = edTimeout.Value;
            pingOptions.RequestCount = edCount.Value;
            pingOptions.ResponseCount = edResponse.Value;
            pingOptions.RequestDelayMs = edDelay.Value;
        }
    }
}
