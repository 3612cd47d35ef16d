/*
 * XAML markup extension that resolves Text through the app's string resources for the current
 * culture.
 */
using System;
using System.Globalization;
using ValdaRen.LocResources;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ValdaRen.Resource
{
    [ContentProperty ("Text")]
  public class TranslateExtension : IMarkupExtension
	{
	    public	  string Text { get; set; }

        public object  ProvideValue (IServiceProvider serviceProvider)
		{
			// Null Text yields null, and GetString also returns null for an unknown key.
			if (Text == null)
				return null;

			return AppResource.ResourceManager.GetString(Text, CultureInfo.CurrentCulture);
		}
	}
}
