using System.Windows;
using System.Windows.Controls;

namespace ZalraVex.Interface
{
    /// <summary>
    /// Control updates in delegate form, so a worker thread can queue them on the control's
    /// dispatcher (Dispatcher.BeginInvoke(new UpdateContent(UpdateContentControl), label, text)).
    /// </summary>
    public static class ControlHelpers
    {
        public delegate void UpdateContent(ContentControl control, object content);
        public delegate void UpdateVisibility(UIElement control, Visibility visibility);
        public delegate void UpdateEnabled(UIElement control, bool enabled);

        public static void UpdateContentControl(ContentControl control, object content) => control.Content = content;

        public static void UpdateControlVisibility(UIElement control, Visibility visibility) => control.Visibility = visibility;

        public static void UpdateControlEnabled(UIElement control, bool enabled) => control.IsEnabled = enabled;
    }
}
