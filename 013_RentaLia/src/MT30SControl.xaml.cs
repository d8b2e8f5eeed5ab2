using System.CodeDom.Compiler;
using System.Windows;
using System.Windows.Controls;
using Color = System.Windows.Media.Color;
using DataTemplateSelector = System.Windows.Controls.DataTemplateSelector;
using ScrollBarVisibility = System.Windows.Controls.ScrollBarVisibility;
using SolidColorBrush = System.Windows.Media.SolidColorBrush;
using TextBox = System.Windows.Controls.TextBox;



namespace RentaLia {
	/// <summary>
	///     Interaction logic for MT30SControl.xaml
	/// </summary>
	public partial class Mt30SControl {
    }
}
