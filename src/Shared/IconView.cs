/*
 * A Xamarin.Forms view that only carries two bindable values: a Foreground color that defaults to
 * default(Color) and a Source string that defaults to null. Both properties read and write through
 * GetValue and SetValue, so bindings and styles must target ForegroundProperty and SourceProperty.
 */
using Xamarin.Forms;

namespace Runner.Dispatch.Lannevel.Shared

{
    public class IconView : View
    {
        public static readonly BindableProperty ForegroundProperty =
               BindableProperty.Create("Foreground", typeof(Color), typeof(IconView), default(Color));

        public Color Foreground
        {
            get { return (Color)GetValue(ForegroundProperty); }
            set { SetValue(ForegroundProperty, value); }
        }

        public static readonly BindableProperty SourceProperty =
            BindableProperty.Create("Source", typeof(string), typeof(IconView));

        public string Source
        {
            get { return (string)GetValue(SourceProperty); }
            set { SetValue(SourceProperty, value); }
        }
    }
}
