namespace Messaging.Messages
{
    /// <summary>Where a transaction screen is on the desktop.</summary>
    public class ScreenLocation
    {
        public double Top { get; set; }
        public double Left { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }
    }
}
