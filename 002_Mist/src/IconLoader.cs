/*
 * Loads icon PNGs embedded under Icons/ in the executing assembly, named after the Icon value, and
 * keeps one BitmapImage per value in a static cache; Icon.None gives null.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media.Imaging;
using System.Windows.Controls;
using System.Reflection;
using System.Windows.Media.Animation;
using System.Windows;

namespace Mist
{
	public static class IconLoader
	{
		static Dictionary<Icon, BitmapImage> Cache = new Dictionary<Icon, BitmapImage>();

		public static BitmapImage Load(Icon icon)
		{
			if (icon == Icon.None)
				return null;

			if (Cache.ContainsKey(icon))
				return Cache[icon];

			// For a value named X, the URI ends in ";component/Icons/X.png".
			BitmapImage image = new BitmapImage(new Uri("pack://application:,,,/" + Assembly.GetExecutingAssembly().GetName().Name + ";component/Icons/" + icon.ToString() + ".png"));
			Cache[icon] = image;

			return image;
		}
	}
}
