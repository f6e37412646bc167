// Stand-in for the platform library ShareLibraryWPF: the platform's text style, here one plain font.
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;

namespace ShareLibraryWPF
{
    public static class StyleChange
    {
        public static void TextTextBlock(FrameworkElement element)
        {
            TextElement.SetFontFamily(element, new FontFamily("Microsoft YaHei"));
        }
    }
}
