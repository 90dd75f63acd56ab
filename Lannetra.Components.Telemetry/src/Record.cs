using System.Linq;
using System.Runtime.InteropServices;

namespace Lannetra.Components.Telemetry
{
    [ComVisible(true)]
    [Guid("7B0C2E51-3D8A-4F4C-9A61-2C5E8F1D0A15")]
    public class Record
    {
        public Record(string name, params Field[] fields)
        {
            Name = name;
            Fields = fields;
        }

        public string Name { get; private set; }

        public Field[] Fields { get; private set; }

        internal bool IsValid
        {
            get { return !string.IsNullOrEmpty(Name) && Fields != null && Fields.All(f => f != null && f.IsValid); }
        }
    }
}
