// Stand-in for the Forms9Patch NuGet package, which is not served here: only the members the app
// calls. Frame is a ContentView with an outline; Label is a Xamarin.Forms Label whose HTML text is
// handed on to Xamarin.Forms' own TextType.Html.
using Xamarin.Forms;

namespace Forms9Patch
{
    public enum AutoFit { None, Width, Lines }

    public class Frame : ContentView
    {
        public static readonly BindableProperty OutlineColorProperty = BindableProperty.Create(nameof(OutlineColor), typeof(Color), typeof(Frame), Color.Default);
        public static readonly BindableProperty OutlineRadiusProperty = BindableProperty.Create(nameof(OutlineRadius), typeof(float), typeof(Frame), 0f);
        public static readonly BindableProperty OutlineWidthProperty = BindableProperty.Create(nameof(OutlineWidth), typeof(float), typeof(Frame), 0f);
        public static readonly BindableProperty HasShadowProperty = BindableProperty.Create(nameof(HasShadow), typeof(bool), typeof(Frame), false);

        public Color OutlineColor { get => (Color)GetValue(OutlineColorProperty); set => SetValue(OutlineColorProperty, value); }
        public Color BorderColor { get => OutlineColor; set => OutlineColor = value; }
        public float OutlineRadius { get => (float)GetValue(OutlineRadiusProperty); set => SetValue(OutlineRadiusProperty, value); }
        public float BorderRadius { get => OutlineRadius; set => OutlineRadius = value; }
        public float OutlineWidth { get => (float)GetValue(OutlineWidthProperty); set => SetValue(OutlineWidthProperty, value); }
        public bool HasShadow { get => (bool)GetValue(HasShadowProperty); set => SetValue(HasShadowProperty, value); }
    }

    public class Label : Xamarin.Forms.Label
    {
        public string HtmlText
        {
            get => TextType == TextType.Html ? Text : null;
            set { TextType = TextType.Html; Text = value; }
        }
        public double MinFontSize { get; set; }
        public int Lines { get; set; }
        public AutoFit AutoFit { get; set; }
    }
}
