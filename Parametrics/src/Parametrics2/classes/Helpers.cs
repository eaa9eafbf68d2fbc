/*
 * Finds the first open window of type T whose title matches exactly, or null when none matches or
 * the title is empty.
 */
using System.Linq;
using System.Windows;

namespace Parametrics2
{
internal static class Helpers
	{
		public static T FindWindow<T>(string title) where T : Window
		{
			return string.IsNullOrEmpty(title) ? null : 
			Application.Current.Windows.OfType<T>().Where(x => x.Title == title).FirstOrDefault();
		}
	}
}
