/*
 * Chooses a value for the current app build variant. The default factory always runs first; its
 * result is replaced by the factory for AppConfig.AppSku when one is supplied. Checks run in order
 * GEM, ORV, SNO, VIC, IND.
 */
using System;
using Xamarin.Forms;
using DalleVik.Portable.Models;

namespace DalleVik.Portable
{
	public static class SkuData
	{
		public static T OnSku<T>(Func<T> defaultValue, Func<T> gem = null, Func<T> orv = null, Func<T> sno = null, Func<T> ind = null, Func<T> vic = null)
		{
			T val = defaultValue();
			if (AppConfig.AppSku == AppSku.GEM && gem != null)
			{
				val = gem();
			}
			else if (AppConfig.AppSku == AppSku.ORV && orv != null)
			{
				val = orv();
			}
			else if (AppConfig.AppSku == AppSku.SNO && sno != null)
			{
				val = sno();
			}
			else if (AppConfig.AppSku == AppSku.VIC && vic != null)
			{
				val = vic();
			}
			else if (AppConfig.AppSku == AppSku.IND && ind != null)
			{
				val = ind();
			}
			return (val);
		}
	}
}
