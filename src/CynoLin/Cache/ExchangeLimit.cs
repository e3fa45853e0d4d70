/*
 * Holds an exchange's used and maximum counts; both read -1 until they are assigned.
 */
using VeltaLia.NinjaScript;
using VeltaLia.Data;
using VeltaLia.Cbi;
using VeltaLia.Gui.Tools;
using System.Xml.Schema;
using System.Collections.Concurrent;

namespace CynoLin.Cache
{
    public class ExchangeLimit
    {
        public int Used { get; set; } = -1;
        public int Max { get; set; } = -1;
    }
}
