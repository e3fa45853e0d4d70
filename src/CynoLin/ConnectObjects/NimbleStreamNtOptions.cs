using System;
using System.ComponentModel;
using CynoLin.DataClient;
using CynoLin.Helpers;
using VeltaLia.Cbi;

namespace CynoLin.ConnectObjects
{
    /// <summary>
    /// Connection options for this adapter; VeltaLia creates NimbleMain from AdapterClassType,
    /// and IsDataProviderOnly marks the connection as supplying data without order routing.
    /// </summary>
    public class NimbleStreamNtOptions : CustomConnectOptions
    {
        public NimbleStreamNtOptions()
        {
            Provider = Settings.REGISTERED_PROVIDER_VALUE;
            Mode = Mode.Live;
        }

        /// <summary>
        /// Hidden from the property grid, like the other members below.
        /// </summary>
        [Browsable(false)]
        public override Type AdapterClassType => typeof(NimbleMain);

        [Browsable(false)]
        public string User { get; set; }

        [Browsable(false)]
        public string Password { get; set; }

        [Browsable(false)]
        public override bool IsDataProviderOnly => true;
    }
}
