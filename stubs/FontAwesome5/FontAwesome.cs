// Stands in for the FontAwesome5 WPF icon library and holds only the members the app uses: a text
// element that shows its Icon, drawn with a Unicode symbol of the system fonts instead of the Font
// Awesome font.
using System.Windows;
using System.Windows.Controls;

namespace FontAwesome5
{
    public class FontAwesome : TextBlock
    {
        public static readonly DependencyProperty IconProperty = DependencyProperty.Register(
            nameof(Icon), typeof(EFontAwesomeIcon), typeof(FontAwesome),
            new PropertyMetadata(EFontAwesomeIcon.None, (d, e) => ((FontAwesome)d).Text = Symbol((EFontAwesomeIcon)e.NewValue)));

        public EFontAwesomeIcon Icon
        {
            get => (EFontAwesomeIcon)GetValue(IconProperty);
            set => SetValue(IconProperty, value);
        }

        private static string Symbol(EFontAwesomeIcon icon) => icon switch
        {
            EFontAwesomeIcon.Solid_Play => "\u25B6",
            EFontAwesomeIcon.Solid_Cog => "\u2699",
            EFontAwesomeIcon.Solid_Unlock => "\U0001F513",
            EFontAwesomeIcon.Solid_PasteSolid => "\U0001F4CB",
            EFontAwesomeIcon.Solid_TurnDownSolid => "\u2935",
            EFontAwesomeIcon.Duotone_Folder => "\U0001F4C1",
            _ => string.Empty
        };
    }
}
