/*
 * Injects one virtual key press into whichever WPF element currently has keyboard focus. Space,
 * the decimal key and ordinary keys are delivered as text compositions through
 * TextCompositionManager, while Back and Return are raised as KeyDown events on the focused
 * element. When no element has focus, the call returns without doing anything.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace RentaLia.ViewModels 
{
    public static class VirtualKeyUtility
    {
        public static void SendKey(Key keyToSend)
        {
            IInputElement elementWithFocus = Keyboard.FocusedElement;
            if (elementWithFocus == null)
                return;

            // Key.Enter and Key.Return share one enum value in WPF, so the Key.Enter that
            // EnterCommand sends arrives at the Return case.
            switch (keyToSend)
            {
                case Key.Space:
                case Key.Back:
                case Key.Return:
                {
                    // Space carries text, so it is sent as a text composition instead.
                    if (keyToSend == Key.Space)
                    {
                        TextCompositionManager.StartComposition(
                            new TextComposition(InputManager.Current, elementWithFocus, " "));
                        break;
                    }
                    // The KeyDown event is raised only when the primary keyboard has an active
                    // presentation source; otherwise Back or Return is dropped without any error.
                    if (Keyboard.PrimaryDevice.ActiveSource != null)
                    {
                        KeyEventArgs e = new KeyEventArgs(Keyboard.PrimaryDevice,
                            PresentationSource.FromVisual((Visual) elementWithFocus), 0, keyToSend) {
                            RoutedEvent = Keyboard.KeyDownEvent
                        };
                        elementWithFocus.RaiseEvent(e);
                    }
                    break;
                }
                default:
                {
                    if (keyToSend == Key.Decimal)
                    {
                        TextCompositionManager.StartComposition(
                            new TextComposition(InputManager.Current, elementWithFocus, "."));
                    }
                    else
                    {
                        // Any other key is typed as the invariant string KeyConverter gives it;
                        // for example, Key.A becomes the text A.
                        TextCompositionManager.StartComposition(
                            new TextComposition(
                            InputManager.Current, 
                            elementWithFocus,
                            new KeyConverter().ConvertToInvariantString(keyToSend)));
                    }

                    break;
                }
            }
        }
    }
}
