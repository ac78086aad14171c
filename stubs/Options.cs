// Stand-in for the host program's plug-in API: settings storage and the base scanner options.
using System.Collections.Generic;

namespace Sysavik.NetViewer.Plugins.API
{
    public interface IOptionsLoader
    {
        int GetIntDef(string name, int defaultValue);
    }

    public interface IOptionsWriter
    {
        void SetInt(string name, int value);
    }

    /// <summary>
    /// Plain in-memory settings store in place of the host's settings storage.
    /// </summary>
    public class MemoryOptionsStore : Dictionary<string, int>, IOptionsLoader, IOptionsWriter
    {
        public int GetIntDef(string name, int defaultValue)
        {
            int value;
            return TryGetValue(name, out value) ? value : defaultValue;
        }

        public void SetInt(string name, int value)
        {
            this[name] = value;
        }
    }

    public class ScannerOptions
    {
        public int TimeoutSec { get; set; }

        public ScannerOptions(IOptionsLoader loader)
        {
            TimeoutSec = loader.GetIntDef("Timeout", 2);
        }

        public virtual void Save(IOptionsWriter writer)
        {
            writer.SetInt("Timeout", TimeoutSec);
        }
    }

    public class ResponseTimeOptions : ScannerOptions
    {
        public int CheckCount { get; set; }

        public ResponseTimeOptions(IOptionsLoader loader)
            : base(loader)
        {
            CheckCount = loader.GetIntDef("CheckCount", 0);
        }

        public override void Save(IOptionsWriter writer)
        {
            base.Save(writer);
            writer.SetInt("CheckCount", CheckCount);
        }
    }
}
