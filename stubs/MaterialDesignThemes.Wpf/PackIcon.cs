// Stand-in for the MaterialDesignThemes.Wpf library, which NuGet does not serve here: a blank
// placeholder for the PackIcon that HomePage.xaml shows, under the library's XAML namespace. It
// draws no icon.
using System.Windows.Controls;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://materialdesigninxaml.net/winfx/xaml/themes", "MaterialDesignThemes.Wpf")]

namespace MaterialDesignThemes.Wpf
{
    public enum PackIconKind
    {
        Lightbulb
    }

    public class PackIcon : Control
    {
        public PackIconKind Kind { get; set; }
    }
}
