/*
 * Lets bindings close a WPF window through an attached bool? DialogResult property, whose change
 * callback copies each new value onto the window's own DialogResult.
 */
using System.Windows;

namespace RentaLia.AttachedProperties
{
    public static class WindowBinding
    {
        public static readonly DependencyProperty DialogResultProperty =
            DependencyProperty.RegisterAttached(
                "DialogResult", typeof(bool?), typeof(WindowBinding),
                new PropertyMetadata(null, DialogResultChanged));

        private static void DialogResultChanged(
            DependencyObject dependencyObject,
            DependencyPropertyChangedEventArgs eventArgs)
        {
            // When attached to anything that is not a Window, the value is stored but has no
            // effect.
            if (dependencyObject is Window window)
            {
                // The callback runs only when the value changes, so setting the same value twice
                // does nothing more.
                window.DialogResult = eventArgs.NewValue as bool?;
            }
        }

        public static void SetDialogResult(DependencyObject element, bool? value)
        {
            element.SetValue(DialogResultProperty, value);
        }

        public static bool? GetDialogResult(DependencyObject element)
        {
            return (bool?)element.GetValue(DialogResultProperty);
        }
    }
}
