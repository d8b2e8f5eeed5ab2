namespace ZalraVex.Interface
{
    /// <summary>The serial number of the device a transaction ran on.</summary>
    public interface IsnDevice
    {
        string SerialNumber { get; set; }
    }

    public class SnDevice : IsnDevice
    {
        public string SerialNumber { get; set; }
    }
}
