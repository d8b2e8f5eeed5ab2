using System.Windows;
using System.Windows.Input;

namespace ZalraVex.Interface
{
    /// <summary>Keyboard handling shared by the entry forms.</summary>
    public static class FocusHelper
    {
        /// <summary>
        /// Enter in a field moves the focus to the next field, as Tab would; the key is then
        /// handled so a default button does not fire as well.
        /// </summary>
        public static void Window_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key != Key.Enter && e.Key != Key.Return) return;
            if (!(sender is UIElement element)) return;
            element.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
            e.Handled = true;
        }
    }
}
