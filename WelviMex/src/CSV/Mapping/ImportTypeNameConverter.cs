/*
 * Turns a certificate type string into its friendly display name for WPF bindings. Non-string
 * values, and every conversion back, return Binding.DoNothing, which leaves the other side of the
 * binding unchanged.
 */
using Garrora.CertificateBuilder.Shared.Network;
using System;
using System.Globalization;
using System.Windows.Data;

namespace WelviMex.CSV.Mapping
{
	public class ImportTypeNameConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			if (value is string)
			{
				return CsvImportCertificateTypeHelper.GetCertificateTypeFriendlyName((string)value);
			}
			return Binding.DoNothing;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			return Binding.DoNothing;
		}
	}
}
