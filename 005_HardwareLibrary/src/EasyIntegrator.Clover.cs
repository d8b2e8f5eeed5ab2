namespace HardwareLibrary
{
    public partial class EasyIntegrator
    {
        /// <summary>
        /// The Clover terminal connection (the SDK's connector, kept as an object so the hub does not
        /// depend on the SDK): the driver stores the connector it opened here, and each new driver
        /// instance picks it up again.
        /// </summary>
        public object DeviceConnector { get; set; }
    }
}
