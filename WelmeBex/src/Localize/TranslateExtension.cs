/*
 * Markup extension that looks up Text as a key in the assembly's AppResources resource set for the
 * culture reported by the platform ILocalize service. It returns the key itself when no
 * translation exists.
 */
using System;
using System.Globalization;
using System.Resources;
using Xamarin.Forms.Xaml;
using System.Reflection;
using Xamarin.Forms;

namespace WelmeBex.Localize
{
    [ContentProperty("Text")]
    public class TranslateExtension : IMarkupExtension
    {
        readonly CultureInfo ci;
        const string ResourceId = "WelmeBex.Localize.Resource.AppResources";

        public TranslateExtension()
        {
            // The culture is captured once per instance, so a later culture change does not affect
            // this instance.
            ci = DependencyService.Get<ILocalize>().GetCurrentCultureInfo();
        }

        public string Text { get; set; }

        public object ProvideValue(IServiceProvider serviceProvider)
        {
            // A missing key yields an empty string rather than null.
            if (Text == null)
                return "";

            ResourceManager resmgr = new ResourceManager(ResourceId, typeof(TranslateExtension).GetTypeInfo().Assembly);

            var translation = resmgr.GetString(Text, ci);

            if (translation == null)
            {
                translation = Text; // returns the key, which GETS DISPLAYED TO THE USER
            }
            return translation;
        }
    }
}
