// Type names only (see PresentationFramework.csproj): what Mono must resolve to load the drivers.
namespace System.Windows.Controls
{
    public class UserControl { }
}
