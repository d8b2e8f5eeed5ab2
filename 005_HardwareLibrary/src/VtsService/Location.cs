namespace HardwareLibrary.net.cloudapp.vtsservice
{
    /// <summary>The VTS location (the web reference's type): VTS.Client's Location under this name.</summary>
    public class Location : VTS.Client.DTOs.Location
    {
    }
}
