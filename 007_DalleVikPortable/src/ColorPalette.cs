using Xamarin.Forms;

namespace DalleVik.Portable
{
	public static class ColorPalette
	{
		/// <summary>
		/// Every AppSku the app can run as needs an entry in all four tables, or the getters below
		/// throw KeyNotFoundException. Values are six-digit RGB hex strings for Color.FromHex.
		/// </summary>
		private static System.Collections.Generic.Dictionary<AppSku, string> baseColor = new System.Collections.Generic.Dictionary<AppSku, string>()
		{
			{ AppSku.GEM, "092C49" },
			{ AppSku.ORV, "234A8C" },
			{ AppSku.SNO, "EE1C24" },
			{ AppSku.IND, "005E9D" },
			{ AppSku.VIC, "005E9D" },
		};

		private static System.Collections.Generic.Dictionary<AppSku, string> detailColor = new System.Collections.Generic.Dictionary<AppSku, string>()
		{
			{ AppSku.GEM, "092C49" },
			{ AppSku.ORV, "526691" },
			{ AppSku.SNO, "660000" },
			{ AppSku.IND, "526691" },
			{ AppSku.VIC, "526691" },
		};

		private static System.Collections.Generic.Dictionary<AppSku, string> navBarColor = new System.Collections.Generic.Dictionary<AppSku, string>()
		{
			{ AppSku.GEM, "092C49" },
			{ AppSku.ORV, "000000" },
			{ AppSku.SNO, "000000" },
			{ AppSku.IND, "005E9D" },
			{ AppSku.VIC, "005E9D" },
		};

		private static System.Collections.Generic.Dictionary<AppSku, string> tabBarColor = new System.Collections.Generic.Dictionary<AppSku, string>()
		{
			{ AppSku.GEM, "092C49" },
			{ AppSku.ORV, "FFFFFF" },
			{ AppSku.SNO, "FFFFFF" },
			{ AppSku.IND, "005E9D" },
			{ AppSku.VIC, "005E9D" },
		};

        /// <summary>
        /// These getters read AppConfig.AppSku on each call, so they follow the current brand.
        /// </summary>
        public static Color PrimaryAppColor
        {
            get
            {
				return Color.FromHex(baseColor[AppConfig.AppSku]);
            }
        }

		public static Color NavBarBackground
		{
			get
			{
				return Color.FromHex(navBarColor[AppConfig.AppSku]);
			}
		}

		public static Color TabBarBackground
		{
			get
			{
				return Color.FromHex(tabBarColor[AppConfig.AppSku]);
			}
		}

		public static Color SmallText
		{
			get
			{
				return Color.FromHex(detailColor[AppConfig.AppSku]);
			}
		}

		public static Color HeaderBackground
		{
			get
			{
				return Color.FromHex("EFEFF4");
			}
		}
		public static Color LightGray
		{
			get
			{
				return Color.FromHex("EFEFF4");
			}
		}

		public static Color VehiclesListBackground
		{
			get
			{
				// Only GEM gets its own list background; every other brand shares the fallback.
				if (AppConfig.AppSku == AppSku.GEM)
				{
					return Color.FromHex("575756");
				}
				return Color.FromHex("00011E");
			}
		}

		public static Color LightBackground
		{
			get
			{
				return Color.FromHex("F5F5F5");
			}
		}

		public static Color BatteryBackground
		{
			get
			{ 
				return Color.FromHex("509C4E"); 
			}
		}
		public static Color Black
		{
			get 
			{ 
				return Color.Black; 
			}
		}

		public static Color Gray
		{
			get
			{
				return Color.Gray;
			}
		}

		public static Color Green
		{
			get
			{
				return Color.Green;
			}
		}

		public static Color Red
		{
			get
			{
				// This reuses the SNO base colour for every brand, so changing the SNO entry also
				// changes Red.
				return Color.FromHex(baseColor[AppSku.SNO]);
			}
		}

		public static Color SemiTransparent
		{
			get
			{
                // The double overload takes 0 to 1 per channel, so this is white at 70% opacity.
                return Color.FromRgba(1, 1, 1, .70);
			}
		}

		public static Color SemiTransparent85
		{
			get
			{
                return Color.FromRgba(1, 1, 1, .85);
			}
		}

		public static Color SemiTransparentBorder
		{
			get
			{
                // Black at 10% opacity.
                return Color.FromRgba(0, 0, 0, .1);
			}
		}

		public static Color Transparent
		{
			get
			{
                return Color.Transparent;
			}
		}

		public static Color White
		{
			get
			{
                return Color.White;
			}
		}
    }
}
