/*
 * Loads a theme file chosen beforehand through the static UpdateSource, and overrides accent
 * colours inside every SharedResources merged into the application's resources.
 */
using System;
using System.Windows;
using System.Windows.Media;

namespace Garrora.ControlLibrary
{
	public class SkinDictionary : ResourceDictionary
	{
		public const string ELLATRA_THEME = "GarroraCertificate.ELLATRATheme.xaml";
		public const string ELLATRA_FIELD_THEME = "GarroraCertificate.ELLATRATheme_Field.xaml";
		public const string GARRORA_CERT_THEME = "GarroraCertificate.GenericTheme.xaml";
		public const string GARRORA_DEFAULT_THEME = "GarroraCertificate.GarroraTheme.xaml";

		/// <summary>
		/// Shared by all instances; only dictionaries constructed after UpdateSource pick up the
		/// new value.
		/// </summary>
		static string ThemeURI { get; set; }

		public SkinDictionary()
		{
			if (!string.IsNullOrWhiteSpace(ThemeURI))
			{
				Source = new Uri(string.Format("pack://application:,,,/Garrora.ControlLibrary;component/Themes/{0}", ThemeURI));
			}
		}

		public static void UpdateSource(string themeURI)
		{
			ThemeURI = themeURI;
		}

		/// <summary>
		/// All three accent colour keys get the same colour. A blank hex value changes nothing.
		/// Each call merges another dictionary last, and in WPF the last merged dictionary's keys
		/// take precedence.
		/// </summary>
		public static void UpdateAccentColour(string baseColourHex, Application app)
		{
			foreach (ResourceDictionary dictionary in app.Resources.MergedDictionaries)
			{
				var sharedResources = dictionary as SharedResources;
				if (sharedResources != null && !string.IsNullOrWhiteSpace(baseColourHex))
				{
					var resDic = new ResourceDictionary();
					var color = (Color)ColorConverter.ConvertFromString(baseColourHex);
					resDic.BeginInit();
					resDic["AccentColour"] = color;
					resDic["AccentColour_Medium"] = color;
					resDic["AccentColour_Dark"] = color;
					resDic["AccentBrush"] = new SolidColorBrush(color);
					resDic.EndInit();

					sharedResources.MergedDictionaries.Add(resDic);
				}
			}
		}
	}
}
