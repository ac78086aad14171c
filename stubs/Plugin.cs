// Stand-in for the host program's plug-in API: the plug-in entry point and its editor.
using System.Collections.Generic;
using System.Windows.Controls;

namespace Sysavik.NetViewer.Plugins.API
{
    public abstract class Plugin
    {
        public abstract string Name { get; }

        public abstract ScannerOptions LoadOptions(IOptionsLoader loader);

        public abstract Scanner CreateScanner(string address, Login login, Dictionary<string, string> attributes,
            ScannerOptions options, ScanCompletedCallback callback, object userObject);

        public abstract IEnumerable<IPluginEditor> GetEditors();
    }

    /// <summary>
    /// Credentials the host hands to a scanner; this check needs none.
    /// </summary>
    public class Login
    {
    }

    public interface IPluginEditor
    {
        void Init(ScannerOptions options);
        void Apply(ScannerOptions options);
    }

    public class IntTextBox : TextBox
    {
        public int Value
        {
            get
            {
                int value;
                int.TryParse(Text, out value);
                return value;
            }
            set { Text = value.ToString(); }
        }
    }
}
