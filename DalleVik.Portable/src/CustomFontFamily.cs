/*
 * Supplies font family names for controls. Each named weight is chosen per platform through
 * Device.OnPlatform, or is the literal "none" when AppConfig.AppSku is GEM. The default and alias
 * properties delegate to those weighted getters, so changing one getter changes every name built
 * on it. Values are recomputed on each read, not cached.
 */
using Xamarin.Forms;

namespace DalleVik.Portable
{
	public static class CustomFontFamily
	{
		/// <summary>
		/// Returned in place of a font name for the GEM SKU. Controls receive this literal string,
		/// not null.
		/// </summary>
		static string none = "none";
		public static string None
		{
			get { return none; }
		}

		public static string DefaultButton
		{
			get { return RegularHeavy; }
		}

		public static string DefaultLabel
		{
			get { return RegularMedium; }
		}

		public static string DefaultEntry
		{
			get { return RegularMedium; }
		}

		public static string DefaultPicker
		{
			get { return RegularMedium; }
		}

		public static string ItalicBlack
		{
			get
			{
				// Arguments follow Device.OnPlatform's iOS, Android, WinPhone order: Android takes
				// the .otf asset file name and the other two take the font's internal name.
				return AppConfig.AppSku != AppSku.GEM
					? Device.OnPlatform("UnitedItalicSemiExt-Black", "UnitedItalicSemiExtBlack.otf", "UnitedItalicSemiExt-Black")
					: none;
			}
		}

		public static string RegularBlack
		{
			get
			{
				return AppConfig.AppSku != AppSku.GEM
					? Device.OnPlatform("UnitedSansReg-Black", "UnitedSansRegBlack.otf", "UnitedSansReg-Black")
					: none;
			}
		}

		public static string RegularBold
		{
			get
			{
				return AppConfig.AppSku != AppSku.GEM
					? Device.OnPlatform("UnitedSansReg-Bold", "UnitedSansRegBold.otf", "UnitedSansReg-Bold")
					: none;
			}
		}

		public static string RegularHeavy
		{
			get
			{
				return AppConfig.AppSku != AppSku.GEM
					? Device.OnPlatform("UnitedSansReg-Heavy", "UnitedSansRegHeavy.otf", "UnitedSansReg-Heavy")
					: none;
			}
		}

		public static string RegularMedium
		{
			get
			{
				return AppConfig.AppSku != AppSku.GEM
					? Device.OnPlatform("UnitedSansReg-Medium", "UnitedSansRegMedium.otf", "UnitedSansReg-Medium")
					: none;
			}
		}

		public static string ItalicMedium
		{
			get
			{
				return AppConfig.AppSku != AppSku.GEM
					? Device.OnPlatform("UnitedItalicReg-Medium", "UnitedItalicRegMedium.otf", "UnitedItalicReg-Medium")
					: none;
			}
		}
		/// <summary>
		/// Thin and Standard resolve to the same medium weight, and ItalicBold resolves to the
		/// black italic.
		/// </summary>
		public static string Standard => RegularMedium;
		public static string Bold => RegularBold;
		public static string Bolder => RegularHeavy;
		public static string Thin => RegularMedium;
		public static string ItalicStandard => ItalicMedium;
		public static string ItalicBold => ItalicBlack;
	}
}
