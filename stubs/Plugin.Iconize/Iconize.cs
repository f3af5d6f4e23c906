// Stand-in for Plugin.Iconize: the icon views as plain Forms views that show the icon's name as their text.
using Xamarin.Forms;

namespace Plugin.Iconize
{
    public interface IIconModule
    {
    }

    /// <summary>
    /// Registers icon fonts; the stand-in draws no glyphs.
    /// </summary>
    public static class Iconize
    {
        public static IIconModules With(IIconModule module) => Modules.Instance.With(module);

        private sealed class Modules : IIconModules
        {
            public static readonly Modules Instance = new Modules();

            /// <summary>
            /// Ignores the module and keeps no list, unlike Iconize, which registers each module's
            /// icons for lookup by key.
            /// </summary>
            public IIconModules With(IIconModule module) => this;
        }
    }

    public interface IIconModules
    {
        IIconModules With(IIconModule module);
    }

    public class IconButton : Button
    {
    }

    public class IconLabel : Label
    {
    }

    public class IconImage : Image
    {
        public static readonly BindableProperty IconProperty = BindableProperty.Create(nameof(Icon), typeof(string), typeof(IconImage));

        public static readonly BindableProperty IconColorProperty = BindableProperty.Create(nameof(IconColor), typeof(Color), typeof(IconImage), Color.Default);

        public string Icon
        {
            get => (string)GetValue(IconProperty);
            set => SetValue(IconProperty, value);
        }

        public Color IconColor
        {
            get => (Color)GetValue(IconColorProperty);
            set => SetValue(IconColorProperty, value);
        }
    }
}

namespace Plugin.Iconize.Fonts
{
    public class FontAwesomeBrandsModule : IIconModule
    {
    }

    public class FontAwesomeRegularModule : IIconModule
    {
    }

    public class FontAwesomeSolidModule : IIconModule
    {
    }
}
