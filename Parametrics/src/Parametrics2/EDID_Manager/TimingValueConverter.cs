using System;
using System.Windows.Data;
using Parametrics.EDID;

namespace Parametrics2
{
// Takes a bit-wise combination of the Timing enum,
// and returns whether the bit corresponding to the 
// Timing enum parameter is true or false.
	public class TimingValueConverter : IValueConverter
	{
		private EDID.Timing target;

		public object Convert(object value, Type targetType,
			object parameter, System.Globalization.CultureInfo culture)
		{
			EDID.Timing mask =
				(EDID.Timing)Enum.Parse(typeof(EDID.Timing), (string)parameter);

			target = (EDID.Timing)value;
			return (mask & target) != 0;
		}

		public object ConvertBack(object value, Type targetType,
			object parameter, System.Globalization.CultureInfo culture)
		{
			target ^= (EDID.Timing)Enum.Parse(typeof(EDID.Timing), (string)parameter);
			return target;
		}
	}
}
