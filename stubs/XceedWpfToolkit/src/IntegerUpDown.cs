// Stand-in for the Xceed WPF toolkit's IntegerUpDown (the toolkit is not served here): a text box
// with up/down buttons holding a nullable int between Minimum and Maximum, built in code.
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.xceed.com/wpf/xaml/toolkit", "Xceed.Wpf.Toolkit")]

namespace Xceed.Wpf.Toolkit
{
    public class IntegerUpDown : UserControl
    {
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(
            nameof(Value), typeof(int?), typeof(IntegerUpDown),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (d, e) => ((IntegerUpDown)d).ShowValue(), (d, v) => ((IntegerUpDown)d).Clamp((int?)v)));

        /// <summary>
        /// Minimum and Maximum default to null here, so no bound applies. Xceed's IntegerUpDown
        /// defaults them to int.MinValue and int.MaxValue.
        /// </summary>
        public static readonly DependencyProperty MinimumProperty = DependencyProperty.Register(
            nameof(Minimum), typeof(int?), typeof(IntegerUpDown), new PropertyMetadata(null, (d, e) => d.CoerceValue(ValueProperty)));

        public static readonly DependencyProperty MaximumProperty = DependencyProperty.Register(
            nameof(Maximum), typeof(int?), typeof(IntegerUpDown), new PropertyMetadata(null, (d, e) => d.CoerceValue(ValueProperty)));

        public static readonly DependencyProperty IncrementProperty = DependencyProperty.Register(
            nameof(Increment), typeof(int), typeof(IntegerUpDown), new PropertyMetadata(1));

        private readonly TextBox _text = new TextBox { VerticalContentAlignment = VerticalAlignment.Center };

        public IntegerUpDown()
        {
            var up = new RepeatButton { Content = "\u25B2", FontSize = 6, Padding = new Thickness(0) };
            var down = new RepeatButton { Content = "\u25BC", FontSize = 6, Padding = new Thickness(0) };
            up.Click += (s, e) => Value = (Value ?? 0) + Increment;
            down.Click += (s, e) => Value = (Value ?? 0) - Increment;
            // Typed text is committed only when focus leaves the box. Xceed's IntegerUpDown also
            // commits on Enter and spins with the arrow keys and mouse wheel, which this stub does
            // not.
            _text.LostFocus += (s, e) => ReadText();

            var buttons = new UniformGrid { Rows = 2, Columns = 1, Width = 14 };
            buttons.Children.Add(up);
            buttons.Children.Add(down);
            var panel = new DockPanel();
            DockPanel.SetDock(buttons, Dock.Right);
            panel.Children.Add(buttons);
            panel.Children.Add(_text);
            Content = panel;
        }

        public int? Value { get => (int?)GetValue(ValueProperty); set => SetValue(ValueProperty, value); }
        public int? Minimum { get => (int?)GetValue(MinimumProperty); set => SetValue(MinimumProperty, value); }
        public int? Maximum { get => (int?)GetValue(MaximumProperty); set => SetValue(MaximumProperty, value); }
        public int Increment { get => (int)GetValue(IncrementProperty); set => SetValue(IncrementProperty, value); }

        private object Clamp(int? value)
        {
            if (value == null) return null;
            if (Minimum.HasValue && value < Minimum) return Minimum;
            if (Maximum.HasValue && value > Maximum) return Maximum;
            return value;
        }

        /// <summary>Typed text becomes the value; text that is not a whole number restores the shown value.</summary>
        private void ReadText()
        {
            if (string.IsNullOrWhiteSpace(_text.Text)) Value = null;
            else if (int.TryParse(_text.Text.Trim(), NumberStyles.Integer, CultureInfo.CurrentCulture, out var v)) Value = v;
            ShowValue();
        }

        private void ShowValue() => _text.Text = Value?.ToString(CultureInfo.CurrentCulture) ?? string.Empty;
    }
}
