using System;
using System.Resources;
using Runner.Dispatch.Lannevel.Shared;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Runner.Dispatch.Lannevel.Helpers
{
    /// <summary>
    /// {i18n:Translate KEY}: the text of KEY in the resources named by Main.ResourceId, in
    /// Main.currentCulture; a key the resources lack shows as itself.
    /// </summary>
    [ContentProperty("Text")]
    public class TranslateExtension : IMarkupExtension
    {
        static readonly Lazy<ResourceManager> ResMgr = new Lazy<ResourceManager>(
            () => new ResourceManager(Main.ResourceId, typeof(TranslateExtension).Assembly));

        public string Text { get; set; }

        public object ProvideValue(IServiceProvider serviceProvider)
        {
            if (Text == null)
                return "";

            return ResMgr.Value.GetString(Text, Main.currentCulture) ?? Text;
        }
    }
}
