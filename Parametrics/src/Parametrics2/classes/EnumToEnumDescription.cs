/*
 * Turns an enum value into a list of every member of its type, each paired with its Description
 * attribute text or, without one, its name. The passed value only selects the type.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Data;

namespace Parametrics2
{
/// <summary>
/// Converter for displaying the enum description of individual enums
/// </summary>
	public class EnumToEnumDescriptionListConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			// A null value throws here; a non-enum value returns null, and ConvertBack always
			// returns null.
			var t = value.GetType();
			if (t.IsEnum)
			{
				var outputList = new List<KeyValuePair<object, string>>();
				foreach (var item in Enum.GetValues(t))
				{
					var fieldInfo = item.GetType().GetField(item.ToString());
					var descriptions = (DescriptionAttribute[])fieldInfo.GetCustomAttributes(typeof(DescriptionAttribute), false);
					outputList.Add(new KeyValuePair<object, string>(item, descriptions.Length > 0
						? descriptions[0].Description
						: item.ToString()));
				}
				return outputList;
			}
			return null;
		}

		public object ConvertBack(object value, Type targetType, object parameter,
			System.Globalization.CultureInfo culture)
		{
			return null;
		}
	}
}
