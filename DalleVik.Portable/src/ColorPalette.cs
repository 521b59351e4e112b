/*
 * Supplies the app's colours as static Color getters built mostly from hex strings. Four
 * brand-dependent values (primary, navigation bar, tab bar and small text) are looked up in
 * per-AppSku tables using AppConfig.AppSku as it stands at each read, and the vehicles list
 * background branches on the same setting. The rest are fixed. Nothing is cached: each getter
 * parses its hex again and returns a new Color, so callers see a brand change on their next read
 * but not in values they already hold.
 */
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

		/// <summary>
		/// Collection initializers call Add, so a repeated AppSku key in any of these tables throws
		/// during static initialization, and the first use of the class then fails with a
		/// TypeInitializationException.
		/// </summary>
		private static System.Collections.Generic.Dictionary<AppSku, string> detailColor = new System.Collections.Generic.Dictionary<AppSku, string>()
		{
			{ AppSku.GEM, "092C49" },
			{ AppSku.ORV, "526691" },
			{ AppSku.SNO, "660000" },
			{ AppSku.IND, "526691" },
			{ AppSku.VIC, "526691" },
		};

		/// <summary>
		/// Each table is read only by its own getter, with baseColor also read by Red, so a brand's
		/// entries are independent. ORV and SNO use black here while their base colours differ.
		/// </summary>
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
				// SmallText is served from detailColor. For GEM this gives the same value as
				// PrimaryAppColor, because both tables hold 092C49 for that brand.
				return Color.FromHex(detailColor[AppConfig.AppSku]);
			}
		}

		public static Color HeaderBackground
		{
			get
			{
				// HeaderBackground, LightGray, PageBackgroundColorGray and SearchBarBackground
				// repeat the same hex as separate literals, so editing one leaves the others
				// unchanged.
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
				// The fallback covers ORV, SNO, IND and VIC, and any AppSku value added later that
				// is not GEM.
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
				// Black, Gray, Green, Transparent and White forward to the built-in Xamarin.Forms
				// named colours rather than parsing hex like the other getters.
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
                // This is white at 85% opacity. It is close to SemiTransparentWhite85, whose alpha
                // byte D9 is 217/255 ≈ 0.851, but the two Color values are not exactly equal.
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

		/// <summary>
		/// Unlike the rest of the class, this is a string, for callers that need raw hex. A const
		/// is copied into the calling code when it is compiled, so changing it takes effect only
		/// after those callers are rebuilt. It matches ActiveAlertRed and the other D0021B entries.
		/// </summary>
		public const string TextRedColorHex = "D0021B";
		/// <summary>
		/// These expression-bodied properties behave like the block getters above: each read parses
		/// the literal again and builds a new Color.
		/// </summary>
		public static Color ActiveAlertBannerBackgroundColorYellow => Color.FromHex("FFD100");
		public static Color ActiveAlertRed => Color.FromHex("D0021B");
		public static Color BlueExternalLinkColor => Color.FromHex("0079C1");
		public static Color BoderLightGray => Color.FromHex("D8D8D8");
		public static Color BorderColor => Color.FromHex("CCCCCC");
		public static Color BottomDrawerSeparator => Color.FromHex("E0E0E0");
		public static Color ButtonDisabled => Color.FromHex("B2B2B2");
		/// <summary>
		/// A disabled clear button has no fill at all, rather than a grey tone like ButtonDisabled.
		/// </summary>
		public static Color ClearButtonDisabled => Color.Transparent;
		public static Color CheckBoxSkuColor => Color.FromHex("0079C1");
		public static Color DefaultViewGray => Color.FromHex("F2F2F2");
		public static Color DisabledIconGray => Color.FromHex("C7C7CC");
		public static Color DistanceLabelTextColor => Color.FromHex("8E8E93");
		/// <summary>
		/// FromHex reads eight-digit strings as AARRGGBB, with alpha first. Here 40 gives alpha
		/// 64/255, about 25%, over black.
		/// </summary>
		public static Color DropShadowColor => Color.FromHex("40000000");
		public static Color EmptyRidesTabIconGray => Color.FromHex("C7C7CC");
		public static Color FrameBorderColor => Color.FromHex("DDDDDD");
		/// <summary>
		/// Alpha 33 is 51/255, so this is black at 20% opacity.
		/// </summary>
		public static Color FrameShadowColor => Color.FromHex("33000000");
		public static Color GoldRatingColor => Color.FromHex("FFCC00");
		public static Color GrayBackground => Color.FromHex("F2F2F2");
		public static Color GrayDividerLine => Color.FromHex("DDDDDD");
		public static Color GrayToastMessage => Color.FromHex("666666");
		public static Color GrayVehicleNotificationIcon => Color.FromHex("8E8E93");
		public static Color GrayishBlue => Color.FromHex("6C7A89");
		public static Color GrayishRed => Color.FromHex("B85C5C");
		public static Color GreenCheckmarkColor => Color.FromHex("26C407");
		public static Color HintTextGray => Color.FromHex("9B9B9B");
		public static Color HintTextRed => Color.FromHex("D0021B");
		public static Color IconGray => Color.FromHex("8E8E93");
		public static Color MapShadeColor => Color.FromHex("80000000");
		public static Color MenuHeaderBackgroundColor => Color.FromHex("1C1C1E");
		public static Color PageBackgroundColorGray => Color.FromHex("EFEFF4");
		public static Color ProfileBackgroundImageColor => Color.FromHex("4A4A4A");
		public static Color RedDiagnosticCode => Color.FromHex("D0021B");
		public static Color RedDiagnosticCodeBackground => Color.FromHex("FDECEC");
		public static Color RedDiagnosticCodeRead => Color.FromHex("E57373");
		public static Color RidePlanningStopColor => Color.FromHex("0099CC");
		public static Color RideRecordingLine => Color.FromHex("0099CC");
		public static Color RideStatsColor => Color.FromHex("4A4A4A");
		public static Color RidingConditionGood => Color.FromHex("26C407");
		public static Color RidingConditionOkay => Color.FromHex("FFCC00");
		public static Color RidingConditionPoor => Color.FromHex("D0021B");
		public static Color RidingConditionUnknown => Color.FromHex("8E8E93");
		public static Color SearchBarBackground => Color.FromHex("EFEFF4");
		public static Color SemiTransparentBlack => Color.FromHex("80000000");
		/// <summary>
		/// Alpha 00 makes this fully transparent, whatever its colour channels.
		/// </summary>
		public static Color SemiTransparentBlack0 => Color.FromHex("00000000");
		/// <summary>
		/// Alpha 0D is 13/255, about 5% black.
		/// </summary>
		public static Color SemiTransparentBlack05 => Color.FromHex("0D000000");
		/// <summary>
		/// SemiTransparentBlack50, SemiTransparentBlack and MapShadeColor all hold 80000000, which
		/// is black at 128/255, about 50%.
		/// </summary>
		public static Color SemiTransparentBlack50 => Color.FromHex("80000000");
		/// <summary>
		/// Alpha 54 is 84/255, about 33% white.
		/// </summary>
		public static Color SemiTransparentWhite33 => Color.FromHex("54FFFFFF");
		public static Color SemiTransparentWhite50 => Color.FromHex("80FFFFFF");
		public static Color SemiTransparentWhite85 => Color.FromHex("D9FFFFFF");
		public static Color ShadowColor => Color.FromHex("40000000");
		public static Color SideDrawerBackgroundColor => Color.FromHex("1C1C1E");
		public static Color SideDrawerButton => Color.FromHex("FFFFFF");
		public static Color SideDrawerDivider => Color.FromHex("3A3A3C");
		public static Color SideDrawerExternalLink => Color.FromHex("8E8E93");
		public static Color SideDrawerNotification => Color.FromHex("D0021B");
		public static Color SkuButtonBackgroundBlue => Color.FromHex("0079C1");
		public static Color SkuButtonDisabledBackgroundGray => Color.FromHex("E5E5EA");
		public static Color SkuButtonDisabledIconTextGray => Color.FromHex("8E8E93");
		public static Color SkuButtonIconTextBlue => Color.FromHex("0079C1");
		public static Color SportSelectorBodyFrameColor => Color.FromHex("F5F5F5");
		public static Color SportSelectorHeaderColor => Color.FromHex("4A4A4A");
		/// <summary>
		/// This equals the ORV entry in baseColor but is its own literal, so it does not follow
		/// edits to that table or the current brand.
		/// </summary>
		public static Color SportSelectorOffRoadColor => Color.FromHex("234A8C");
		public static Color SportsSelectorBackGroundColor => Color.FromHex("FFFFFF");
		public static Color SportsSelectorDividerColor => Color.FromHex("DDDDDD");
		public static Color StopRideTrackingGreen => Color.FromHex("26C407");
		public static Color StopRideTrackingRed => Color.FromHex("D0021B");
		public static Color SwitchToggledGreenColor => Color.FromHex("4CD964");
		public static Color SwitchToggledLightGreenColor => Color.FromHex("A5EDB1");
		public static Color SyncStatusDisableBackgroundColor => Color.FromHex("8E8E93");
		public static Color SyncStatusEnableBackgroundColor => Color.FromHex("26C407");
		public static Color SyncStatusHasChangesBackgroundColor => Color.FromHex("FF7E00");
		public static Color TelemetryGaugeFaultColor => Color.FromHex("D0021B");
		public static Color TextGray => Color.FromHex("8E8E93");
		public static Color TrailsSelectedColor => Color.FromHex("FF7E00");
		public static Color UnselectableCheckmarkColor => Color.FromHex("C7C7CC");
		public static Color UnselectedRatingColor => Color.FromHex("D8D8D8");
		public static Color VehicleNotificationGreen => Color.FromHex("26C407");
		public static Color VehicleNotificationRed => Color.FromHex("D0021B");
		public static Color VehicleNotificationYellow => Color.FromHex("FFCC00");
		public static Color VehicleSpecBanner => Color.FromHex("4A4A4A");
		public static Color VehicleTypeBodyTextColor => Color.FromHex("4A4A4A");
		/// <summary>
		/// The enum's integer value is treated as 0xRRGGBB, and each byte is masked out for the int
		/// overload of FromRgb, which takes 0 to 255 per channel. For example, 0x234A8C gives red
		/// 0x23 = 35, green 0x4A = 74 and blue 0x8C = 140. Bits above the low 24 are discarded by
		/// the masks.
		/// </summary>
		public static Color EntityColor(Models.EntityColor color) => Color.FromRgb(((int)color >> 16) & 0xFF, ((int)color >> 8) & 0xFF, (int)color & 0xFF);
	}
}
