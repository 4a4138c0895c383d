// Stand-in for the FontAwesome.WPF package (ImageAwesome and FontAwesomeIcon), which no registry
// here serves. Only what MainView uses is here; the icon font is not rebuilt, so icons draw blank.
using System.Windows.Controls;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.fontawesome.io/icons/", "FontAwesome.WPF")]

namespace FontAwesome.WPF
{
    public enum FontAwesomeIcon
    {
        Bars,
        Home,
        FolderOpen,
        Cog,
        Download,
        PowerOff,
        Play,
        Trash,
        WindowMinimize,
        WindowMaximize,
        Close,
        Refresh
    }

    /// <summary>
    /// An Image that would show one icon of the font; Spin would turn it.
    /// </summary>
    public class ImageAwesome : Image
    {
        public FontAwesomeIcon Icon { get; set; }

        public bool Spin { get; set; }
    }
}
