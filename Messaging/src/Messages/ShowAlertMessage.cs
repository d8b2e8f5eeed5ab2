using System.Windows.Media;

namespace Messaging.Messages
{
    /// <summary>
    /// An alert with two lines, the second in its own colour. The brush is kept in an object field,
    /// so the message still loads where WPF is absent (Mono); only reading the colour needs WPF.
    /// </summary>
    public class ShowAlertMessage
    {
        private object _message2Color;

        public string Message { get; set; }
        public string Message2 { get; set; }
        public SolidColorBrush Message2Color
        {
            get { return (SolidColorBrush)_message2Color; }
            set { _message2Color = value; }
        }
    }
}
