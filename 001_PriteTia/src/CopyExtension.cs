/*
 * XAML markup extension that looks up the Key string in the Copy resource manager.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PriteTia
{
	[ContentProperty("Key")]
    public class CopyExtension : IMarkupExtension
	{
		public string Key { get; set; }

		public object ProvideValue(IServiceProvider serviceProvider)
			=> Copy.ResourceManager.GetString(Key);
	}
}
