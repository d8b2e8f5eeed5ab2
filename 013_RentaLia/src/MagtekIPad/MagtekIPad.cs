using System;
using IPADLib;
using ZalraVex.Interface;
using Messaging;

namespace ZalraVex.MagtekIPad
{
    /// <summary>
    /// The MagTek IPAD PIN pad as the settings panel drives it: opens the pad on creation and
    /// exposes it (pp) for card requests and its configuration block.
    /// </summary>
    public class MagtekIPad
    {
        private readonly IEasyIntegrator _easyIntegrator;

        /// <summary>The pad; null after a failed configuration read.</summary>
        public IPAD pp { get; set; }

        public MagtekIPad(IEasyIntegrator easyIntegrator)
        {
            _easyIntegrator = easyIntegrator;
            try
            {
                pp = new IPAD();
                if (pp.Open() != OpStatus.OK) pp = null;
            }
            catch (Exception ex)
            {
                _easyIntegrator.Log.log("MagtekIPad: the pad could not be opened: " + ex.Message, Verbosity.Info);
                pp = null;
            }
        }

        /// <summary>True when the pad is open.</summary>
        public bool CheckConnection() => pp != null && pp.IsOpen;

        /// <summary>Opens the pad again if it was closed.</summary>
        public void Online()
        {
            if (pp == null) pp = new IPAD();
            if (!pp.IsOpen && pp.Open() != OpStatus.OK)
                throw new InvalidOperationException("The MagTek IPAD could not be opened.");
        }

        /// <summary>Ends any card request and closes the pad.</summary>
        public void Offline() => pp?.Close();

        /// <summary>Ends any card request, leaving the pad open.</summary>
        public void HardReset() => pp?.CancelRequest();

        /// <summary>Writes a configuration block (see MagtekIPadConfig) to the pad.</summary>
        public void SetMsr(byte[] config)
        {
            if (pp == null) throw new InvalidOperationException("The MagTek IPAD is not connected.");
            var status = pp.SetUserConfig(config);
            if (status != OpStatus.OK) throw new InvalidOperationException("The MagTek IPAD refused the settings: " + status);
        }
    }
}
