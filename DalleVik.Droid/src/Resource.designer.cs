#pragma warning disable 1591

namespace DalleVik.Droid {
	
	
	/// <summary>Application and library resources</summary>
	[global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Android.Build.Tasks", "13.2.2.120")]
	public partial class Resource {
		
		static Resource() {
			global::Android.Runtime.ResourceIdManager.UpdateIdValues();
		}
		
		public partial class Drawable {
			
			public const int abc_ab_share_pack_mtrl_alpha = 2131230726;
			
			public const int abc_action_bar_item_background_material = 2131230727;
			
			public const int abc_btn_borderless_material = 2131230728;
			
			public const int abc_btn_check_material = 2131230729;
			
			public const int abc_btn_check_material_anim = 2131230730;
			
			public const int abc_btn_check_to_on_mtrl_000 = 2131230731;
			
			public const int abc_btn_check_to_on_mtrl_015 = 2131230732;
			
			public const int abc_btn_colored_material = 2131230733;
			
			public const int abc_btn_default_mtrl_shape = 2131230734;
			
			public const int abc_btn_radio_material = 2131230735;
			
			public const int abc_btn_radio_material_anim = 2131230736;
			
			public const int abc_btn_radio_to_on_mtrl_000 = 2131230737;
			
			public const int abc_btn_radio_to_on_mtrl_015 = 2131230738;
			
			public const int abc_btn_switch_to_on_mtrl_00001 = 2131230739;
			
			public const int abc_btn_switch_to_on_mtrl_00012 = 2131230740;
			
			public const int abc_cab_background_internal_bg = 2131230741;
			
			public const int abc_cab_background_top_material = 2131230742;
			
			public const int abc_cab_background_top_mtrl_alpha = 2131230743;
			
			public const int abc_control_background_material = 2131230744;
			
			public const int abc_dialog_material_background = 2131230745;
			
			public const int abc_edit_text_material = 2131230746;
			
			public const int abc_ic_ab_back_material = 2131230747;
			
			public const int abc_ic_arrow_drop_right_black_24dp = 2131230748;
			
			public const int abc_ic_clear_material = 2131230749;
			
			public const int abc_ic_commit_search_api_mtrl_alpha = 2131230750;
			
			public const int abc_ic_go_search_api_material = 2131230751;
			
			public const int abc_ic_menu_copy_mtrl_am_alpha = 2131230752;
			
			public const int abc_ic_menu_cut_mtrl_alpha = 2131230753;
			
			public const int abc_ic_menu_overflow_material = 2131230754;
			
			public const int abc_ic_menu_paste_mtrl_am_alpha = 2131230755;
			
			public const int abc_ic_menu_selectall_mtrl_alpha = 2131230756;
			
			public const int abc_ic_menu_share_mtrl_alpha = 2131230757;
			
			public const int abc_ic_search_api_material = 2131230758;
			
			public const int abc_ic_voice_search_api_material = 2131230759;
			
			public const int abc_item_background_holo_dark = 2131230760;
			
			public const int abc_item_background_holo_light = 2131230761;
			
			public const int abc_list_divider_material = 2131230762;
			
			public const int abc_list_divider_mtrl_alpha = 2131230763;
			
			public const int abc_list_focused_holo = 2131230764;
			
			public const int abc_list_longpressed_holo = 2131230765;
			
			public const int abc_list_pressed_holo_dark = 2131230766;
			
			public const int abc_list_pressed_holo_light = 2131230767;
			
			public const int abc_list_selector_background_transition_holo_dark = 2131230768;
			
			public const int abc_list_selector_background_transition_holo_light = 2131230769;
			
			public const int abc_list_selector_disabled_holo_dark = 2131230770;
			
			public const int abc_list_selector_disabled_holo_light = 2131230771;
			
			public const int abc_list_selector_holo_dark = 2131230772;
			
			public const int abc_list_selector_holo_light = 2131230773;
			
			public const int abc_menu_hardkey_panel_mtrl_mult = 2131230774;
			
			public const int abc_popup_background_mtrl_mult = 2131230775;
			
			public const int abc_ratingbar_indicator_material = 2131230776;
			
			public const int abc_ratingbar_material = 2131230777;
			
			public const int abc_ratingbar_small_material = 2131230778;
			
			public const int abc_scrubber_control_off_mtrl_alpha = 2131230779;
			
			public const int abc_scrubber_control_to_pressed_mtrl_000 = 2131230780;
			
			public const int abc_scrubber_control_to_pressed_mtrl_005 = 2131230781;
			
			public const int abc_scrubber_primary_mtrl_alpha = 2131230782;
			
			public const int abc_scrubber_track_mtrl_alpha = 2131230783;
			
			public const int abc_seekbar_thumb_material = 2131230784;
			
			public const int abc_seekbar_tick_mark_material = 2131230785;
			
			public const int abc_seekbar_track_material = 2131230786;
			
			public const int abc_spinner_mtrl_am_alpha = 2131230787;
			
			public const int abc_spinner_textfield_background_material = 2131230788;
			
			public const int abc_star_black_48dp = 2131230789;
			
			public const int abc_star_half_black_48dp = 2131230790;
			
			public const int abc_switch_thumb_material = 2131230791;
			
			public const int abc_switch_track_mtrl_alpha = 2131230792;
			
			public const int abc_tab_indicator_material = 2131230793;
			
			public const int abc_tab_indicator_mtrl_alpha = 2131230794;
			
			public const int abc_text_cursor_material = 2131230795;
			
			public const int abc_text_select_handle_left_mtrl = 2131230796;
			
			public const int abc_text_select_handle_middle_mtrl = 2131230797;
			
			public const int abc_text_select_handle_right_mtrl = 2131230798;
			
			public const int abc_textfield_activated_mtrl_alpha = 2131230799;
			
			public const int abc_textfield_default_mtrl_alpha = 2131230800;
			
			public const int abc_textfield_search_activated_mtrl_alpha = 2131230801;
			
			public const int abc_textfield_search_default_mtrl_alpha = 2131230802;
			
			public const int abc_textfield_search_material = 2131230803;
			
			public const int abc_vector_test = 2131230804;
			
			public const int AcceptIcon = 2131230805;
			
			public const int ActivateRideCommandPlus = 2131230806;
			
			public const int ActivateRideCommandPlusBG = 2131230807;
			
			public const int AddBike2020 = 2131230808;
			
			public const int AddMaintenanceRecord = 2131230809;
			
			public const int addManualVehicles = 2131230810;
			
			public const int AddORV2020 = 2131230811;
			
			public const int AddSlingshot2020 = 2131230812;
			
			public const int anyIcon = 2131230813;
			
			public const int anySatIcon = 2131230814;
			
			public const int atvIcon = 2131230815;
			
			public const int atvLine = 2131230816;
			
			public const int atvSatIcon = 2131230817;
			
			public const int atvSatLine = 2131230818;
			
			public const int atvVehicle = 2131230819;
			
			public const int avd_hide_password = 2131230820;
			
			public const int avd_show_password = 2131230821;
			
			public const int Background = 2131230822;
			
			public const int BackgroundORV = 2131230823;
			
			public const int BackgroundPerformanceOverlay = 2131230824;
			
			public const int BackgroundSideDrawer = 2131230825;
			
			public const int BackgroundSideDrawerTopographic = 2131230826;
			
			public const int BackgroundSNO = 2131230827;
			
			public const int BackgroundTopographic = 2131230828;
			
			public const int Battery = 2131230829;
			
			public const int battery2 = 2131230830;
			
			public const int BearingIcon = 2131230831;
			
			public const int BikeVIN = 2131230832;
			
			public const int BlackDeclineIcon = 2131230833;
			
			public const int BLM = 2131230834;
			
			public const int bluetoothSearch = 2131230835;
			
			public const int bottom_shadow = 2131230836;
			
			public const int BrandLogoAce = 2131230837;
			
			public const int BrandLogoGem = 2131230838;
			
			public const int BrandLogoIND = 2131230839;
			
			public const int BrandLogoRanger = 2131230840;
			
			public const int BrandLogoRZR = 2131230841;
			
			public const int BrandLogoSnow = 2131230842;
			
			public const int BrandLogoSportsman = 2131230843;
			
			public const int BrandLogoSS = 2131230844;
			
			public const int BrandLogoVIC = 2131230845;
			
			public const int Bridge = 2131230846;
			
			public const int btn_checkbox_checked_mtrl = 2131230847;
			
			public const int btn_checkbox_checked_to_unchecked_mtrl_animation = 2131230848;
			
			public const int btn_checkbox_unchecked_mtrl = 2131230849;
			
			public const int btn_checkbox_unchecked_to_checked_mtrl_animation = 2131230850;
			
			public const int btn_radio_off_mtrl = 2131230851;
			
			public const int btn_radio_off_to_on_mtrl_animation = 2131230852;
			
			public const int btn_radio_on_mtrl = 2131230853;
			
			public const int btn_radio_on_to_off_mtrl_animation = 2131230854;
			
			public const int BureauOfReclamation = 2131230855;
			
			public const int ButtonPlus = 2131230856;
			
			public const int Camping = 2131230857;
			
			public const int charge = 2131230858;
			
			public const int checkbox_checked = 2131230859;
			
			public const int checkbox_unchecked = 2131230860;
			
			public const int CheckInContactsCardBG = 2131230861;
			
			public const int CheckmarkIconDTC = 2131230862;
			
			public const int chevron = 2131230863;
			
			public const int ChevronGray = 2131230864;
			
			public const int CircleButton = 2131230865;
			
			public const int CircleButtonIcon = 2131230866;
			
			public const int CircleShadow = 2131230867;
			
			public const int clear_text = 2131230868;
			
			public const int closedIcon = 2131230869;
			
			public const int closedLine = 2131230870;
			
			public const int closedSatLine = 2131230871;
			
			public const int closedSnowIcon = 2131230872;
			
			public const int clubIcon = 2131230873;
			
			public const int clubLine = 2131230874;
			
			public const int clubSatIcon = 2131230875;
			
			public const int clubSatLine = 2131230876;
			
			public const int clubVehicle = 2131230877;
			
			public const int common_full_open_on_phone = 2131230878;
			
			public const int common_google_signin_btn_icon_dark = 2131230879;
			
			public const int common_google_signin_btn_icon_dark_focused = 2131230880;
			
			public const int common_google_signin_btn_icon_dark_normal = 2131230881;
			
			public const int common_google_signin_btn_icon_dark_normal_background = 2131230882;
			
			public const int common_google_signin_btn_icon_disabled = 2131230883;
			
			public const int common_google_signin_btn_icon_light = 2131230884;
			
			public const int common_google_signin_btn_icon_light_focused = 2131230885;
			
			public const int common_google_signin_btn_icon_light_normal = 2131230886;
			
			public const int common_google_signin_btn_icon_light_normal_background = 2131230887;
			
			public const int common_google_signin_btn_text_dark = 2131230888;
			
			public const int common_google_signin_btn_text_dark_focused = 2131230889;
			
			public const int common_google_signin_btn_text_dark_normal = 2131230890;
			
			public const int common_google_signin_btn_text_dark_normal_background = 2131230891;
			
			public const int common_google_signin_btn_text_disabled = 2131230892;
			
			public const int common_google_signin_btn_text_light = 2131230893;
			
			public const int common_google_signin_btn_text_light_focused = 2131230894;
			
			public const int common_google_signin_btn_text_light_normal = 2131230895;
			
			public const int common_google_signin_btn_text_light_normal_background = 2131230896;
			
			public const int ContactIconAddress = 2131230897;
			
			public const int ContactIconAddressBlack = 2131230898;
			
			public const int ContactIconAddressGray = 2131230899;
			
			public const int ContactIconEmail = 2131230900;
			
			public const int ContactIconEmailBlack = 2131230901;
			
			public const int ContactIconEmailGray = 2131230902;
			
			public const int ContactIconInfo = 2131230903;
			
			public const int ContactIconInfoBlack = 2131230904;
			
			public const int ContactIconInfoGrey = 2131230905;
			
			public const int ContactIconMessage = 2131230906;
			
			public const int ContactIconPhone = 2131230907;
			
			public const int ContactIconPhoneBlack = 2131230908;
			
			public const int ContactIconPhoneGray = 2131230909;
			
			public const int ContactIconSaved = 2131230910;
			
			public const int ContactIconUnsaved = 2131230911;
			
			public const int ContactIconWebsite = 2131230912;
			
			public const int ContactIconWebsiteBlack = 2131230913;
			
			public const int ContactIconWebsiteGray = 2131230914;
			
			public const int context_menu = 2131230915;
			
			public const int context_menu_bottom = 2131230916;
			
			public const int context_menu_top = 2131230917;
			
			public const int CurrentRideBackground = 2131230918;
			
			public const int DeclineIcon = 2131230919;
			
			public const int design_fab_background = 2131230920;
			
			public const int design_ic_visibility = 2131230921;
			
			public const int design_ic_visibility_off = 2131230922;
			
			public const int design_password_eye = 2131230923;
			
			public const int design_snackbar_background = 2131230924;
			
			public const int difficultyDifficult = 2131230925;
			
			public const int difficultyEasy = 2131230926;
			
			public const int difficultyExtreme = 2131230927;
			
			public const int difficultyMedium = 2131230928;
			
			public const int Down = 2131230929;
			
			public const int DownArrow = 2131230930;
			
			public const int DownloadCloudIcon = 2131230931;
			
			public const int DrinkingWater = 2131230932;
			
			public const int Efficiency = 2131230933;
			
			public const int Engine = 2131230934;
			
			public const int Evac = 2131230935;
			
			public const int EvLowBatteryIcon = 2131230936;
			
			public const int ExploreOffRoadCanyon = 2131230937;
			
			public const int ExploreOffRoadDunes = 2131230938;
			
			public const int ExploreOffRoadForest = 2131230939;
			
			public const int ExploreOffRoadMountain = 2131230940;
			
			public const int ExploreOffRoadMud = 2131230941;
			
			public const int ExplorePageDeleteMeImage = 2131230942;
			
			public const int ExploreSnowCrossover = 2131230943;
			
			public const int ExploreSnowMountains = 2131230944;
			
			public const int ExploreSnowTrails = 2131230945;
			
			public const int filterAll = 2131230946;
			
			public const int filterAtv = 2131230947;
			
			public const int filterDate = 2131230948;
			
			public const int filterDistance = 2131230949;
			
			public const int filterLength = 2131230950;
			
			public const int filterMore = 2131230951;
			
			public const int filterMulti = 2131230952;
			
			public const int filterOffRoad = 2131230953;
			
			public const int filterOhm = 2131230954;
			
			public const int filterRating = 2131230955;
			
			public const int filterRov = 2131230956;
			
			public const int filterRov50 = 2131230957;
			
			public const int filterSnow = 2131230958;
			
			public const int fingerprint_dialog_error = 2131230959;
			
			public const int fingerprint_dialog_fp_icon = 2131230960;
			
			public const int FishAndWildlife = 2131230961;
			
			public const int FlyByBackgroundBig = 2131230962;
			
			public const int FlyoverIcon = 2131230963;
			
			public const int FlyoverIconSnow = 2131230964;
			
			public const int FlyoverTrackBackground = 2131230965;
			
			public const int FlyoverTrackBackgroundBig = 2131230966;
			
			public const int Gas = 2131230967;
			
			public const int GaugesPlaceholder = 2131230968;
			
			public const int GenDisabled = 2131230969;
			
			public const int GenOFF = 2131230970;
			
			public const int GenON = 2131230971;
			
			public const int GenPoweringUp = 2131230972;
			
			public const int GeofenceBlankThumbnail = 2131230973;
			
			public const int GhostATV = 2131230974;
			
			public const int GhostIND = 2131230975;
			
			public const int GhostORV = 2131230976;
			
			public const int GhostSLG = 2131230977;
			
			public const int GhostSnow = 2131230978;
			
			public const int googleg_disabled_color_18 = 2131230979;
			
			public const int googleg_standard_color_18 = 2131230980;
			
			public const int GroupRideIcon = 2131230981;
			
			public const int GroupZoom = 2131230982;
			
			public const int GuestGroupRideBackgroundORV = 2131230983;
			
			public const int GuestGroupRideBackgroundSNO = 2131230984;
			
			public const int GuestMaintenanceBackgroundORV = 2131230985;
			
			public const int GuestMaintenanceBackgroundSNO = 2131230986;
			
			public const int GuestPerformanceBackgroundORV = 2131230987;
			
			public const int GuestRidesBackgroundORV = 2131230988;
			
			public const int GuestRidesBackgroundSNO = 2131230989;
			
			public const int Hamburger = 2131230990;
			
			public const int HamburgerNotification = 2131230991;
			
			public const int handle = 2131230992;
			
			public const int HelpIcon = 2131230993;
			
			public const int HideOnMap = 2131230994;
			
			public const int HighlightCircle = 2131230995;
			
			public const int HistoricSite = 2131230996;
			
			public const int hlvLine = 2131230997;
			
			public const int hlvSatLine = 2131230998;
			
			public const int hlvVehicle = 2131230999;
			
			public const int HomeGuestImage = 2131231000;
			
			public const int HomeMultivehicleBackground = 2131231001;
			
			public const int HomePageBottomBackgroundLg = 2131231002;
			
			public const int HomePageBottomBackgroundSm = 2131231003;
			
			public const int HomePageBottomBackgroundTop = 2131231004;
			
			public const int HomeTopBackground = 2131231005;
			
			public const int ic_arrow_down_24dp = 2131231006;
			
			public const int ic_audiotrack_dark = 2131231007;
			
			public const int ic_audiotrack_light = 2131231008;
			
			public const int ic_black = 2131231009;
			
			public const int ic_checked_checkbox = 2131231010;
			
			public const int ic_clock_black_24dp = 2131231011;
			
			public const int ic_dialog_close_dark = 2131231012;
			
			public const int ic_dialog_close_light = 2131231013;
			
			public const int ic_errorstatus = 2131231014;
			
			public const int ic_group_collapse_00 = 2131231015;
			
			public const int ic_group_collapse_01 = 2131231016;
			
			public const int ic_group_collapse_02 = 2131231017;
			
			public const int ic_group_collapse_03 = 2131231018;
			
			public const int ic_group_collapse_04 = 2131231019;
			
			public const int ic_group_collapse_05 = 2131231020;
			
			public const int ic_group_collapse_06 = 2131231021;
			
			public const int ic_group_collapse_07 = 2131231022;
			
			public const int ic_group_collapse_08 = 2131231023;
			
			public const int ic_group_collapse_09 = 2131231024;
			
			public const int ic_group_collapse_10 = 2131231025;
			
			public const int ic_group_collapse_11 = 2131231026;
			
			public const int ic_group_collapse_12 = 2131231027;
			
			public const int ic_group_collapse_13 = 2131231028;
			
			public const int ic_group_collapse_14 = 2131231029;
			
			public const int ic_group_collapse_15 = 2131231030;
			
			public const int ic_group_expand_00 = 2131231031;
			
			public const int ic_group_expand_01 = 2131231032;
			
			public const int ic_group_expand_02 = 2131231033;
			
			public const int ic_group_expand_03 = 2131231034;
			
			public const int ic_group_expand_04 = 2131231035;
			
			public const int ic_group_expand_05 = 2131231036;
			
			public const int ic_group_expand_06 = 2131231037;
			
			public const int ic_group_expand_07 = 2131231038;
			
			public const int ic_group_expand_08 = 2131231039;
			
			public const int ic_group_expand_09 = 2131231040;
			
			public const int ic_group_expand_10 = 2131231041;
			
			public const int ic_group_expand_11 = 2131231042;
			
			public const int ic_group_expand_12 = 2131231043;
			
			public const int ic_group_expand_13 = 2131231044;
			
			public const int ic_group_expand_14 = 2131231045;
			
			public const int ic_group_expand_15 = 2131231046;
			
			public const int ic_keyboard_black_24dp = 2131231047;
			
			public const int ic_media_pause_dark = 2131231048;
			
			public const int ic_media_pause_light = 2131231049;
			
			public const int ic_media_play_dark = 2131231050;
			
			public const int ic_media_play_light = 2131231051;
			
			public const int ic_media_stop_dark = 2131231052;
			
			public const int ic_media_stop_light = 2131231053;
			
			public const int ic_mr_button_connected_00_dark = 2131231054;
			
			public const int ic_mr_button_connected_00_light = 2131231055;
			
			public const int ic_mr_button_connected_01_dark = 2131231056;
			
			public const int ic_mr_button_connected_01_light = 2131231057;
			
			public const int ic_mr_button_connected_02_dark = 2131231058;
			
			public const int ic_mr_button_connected_02_light = 2131231059;
			
			public const int ic_mr_button_connected_03_dark = 2131231060;
			
			public const int ic_mr_button_connected_03_light = 2131231061;
			
			public const int ic_mr_button_connected_04_dark = 2131231062;
			
			public const int ic_mr_button_connected_04_light = 2131231063;
			
			public const int ic_mr_button_connected_05_dark = 2131231064;
			
			public const int ic_mr_button_connected_05_light = 2131231065;
			
			public const int ic_mr_button_connected_06_dark = 2131231066;
			
			public const int ic_mr_button_connected_06_light = 2131231067;
			
			public const int ic_mr_button_connected_07_dark = 2131231068;
			
			public const int ic_mr_button_connected_07_light = 2131231069;
			
			public const int ic_mr_button_connected_08_dark = 2131231070;
			
			public const int ic_mr_button_connected_08_light = 2131231071;
			
			public const int ic_mr_button_connected_09_dark = 2131231072;
			
			public const int ic_mr_button_connected_09_light = 2131231073;
			
			public const int ic_mr_button_connected_10_dark = 2131231074;
			
			public const int ic_mr_button_connected_10_light = 2131231075;
			
			public const int ic_mr_button_connected_11_dark = 2131231076;
			
			public const int ic_mr_button_connected_11_light = 2131231077;
			
			public const int ic_mr_button_connected_12_dark = 2131231078;
			
			public const int ic_mr_button_connected_12_light = 2131231079;
			
			public const int ic_mr_button_connected_13_dark = 2131231080;
			
			public const int ic_mr_button_connected_13_light = 2131231081;
			
			public const int ic_mr_button_connected_14_dark = 2131231082;
			
			public const int ic_mr_button_connected_14_light = 2131231083;
			
			public const int ic_mr_button_connected_15_dark = 2131231084;
			
			public const int ic_mr_button_connected_15_light = 2131231085;
			
			public const int ic_mr_button_connected_16_dark = 2131231086;
			
			public const int ic_mr_button_connected_16_light = 2131231087;
			
			public const int ic_mr_button_connected_17_dark = 2131231088;
			
			public const int ic_mr_button_connected_17_light = 2131231089;
			
			public const int ic_mr_button_connected_18_dark = 2131231090;
			
			public const int ic_mr_button_connected_18_light = 2131231091;
			
			public const int ic_mr_button_connected_19_dark = 2131231092;
			
			public const int ic_mr_button_connected_19_light = 2131231093;
			
			public const int ic_mr_button_connected_20_dark = 2131231094;
			
			public const int ic_mr_button_connected_20_light = 2131231095;
			
			public const int ic_mr_button_connected_21_dark = 2131231096;
			
			public const int ic_mr_button_connected_21_light = 2131231097;
			
			public const int ic_mr_button_connected_22_dark = 2131231098;
			
			public const int ic_mr_button_connected_22_light = 2131231099;
			
			public const int ic_mr_button_connected_23_dark = 2131231100;
			
			public const int ic_mr_button_connected_23_light = 2131231101;
			
			public const int ic_mr_button_connected_24_dark = 2131231102;
			
			public const int ic_mr_button_connected_24_light = 2131231103;
			
			public const int ic_mr_button_connected_25_dark = 2131231104;
			
			public const int ic_mr_button_connected_25_light = 2131231105;
			
			public const int ic_mr_button_connected_26_dark = 2131231106;
			
			public const int ic_mr_button_connected_26_light = 2131231107;
			
			public const int ic_mr_button_connected_27_dark = 2131231108;
			
			public const int ic_mr_button_connected_27_light = 2131231109;
			
			public const int ic_mr_button_connected_28_dark = 2131231110;
			
			public const int ic_mr_button_connected_28_light = 2131231111;
			
			public const int ic_mr_button_connected_29_dark = 2131231112;
			
			public const int ic_mr_button_connected_29_light = 2131231113;
			
			public const int ic_mr_button_connected_30_dark = 2131231114;
			
			public const int ic_mr_button_connected_30_light = 2131231115;
			
			public const int ic_mr_button_connecting_00_dark = 2131231116;
			
			public const int ic_mr_button_connecting_00_light = 2131231117;
			
			public const int ic_mr_button_connecting_01_dark = 2131231118;
			
			public const int ic_mr_button_connecting_01_light = 2131231119;
			
			public const int ic_mr_button_connecting_02_dark = 2131231120;
			
			public const int ic_mr_button_connecting_02_light = 2131231121;
			
			public const int ic_mr_button_connecting_03_dark = 2131231122;
			
			public const int ic_mr_button_connecting_03_light = 2131231123;
			
			public const int ic_mr_button_connecting_04_dark = 2131231124;
			
			public const int ic_mr_button_connecting_04_light = 2131231125;
			
			public const int ic_mr_button_connecting_05_dark = 2131231126;
			
			public const int ic_mr_button_connecting_05_light = 2131231127;
			
			public const int ic_mr_button_connecting_06_dark = 2131231128;
			
			public const int ic_mr_button_connecting_06_light = 2131231129;
			
			public const int ic_mr_button_connecting_07_dark = 2131231130;
			
			public const int ic_mr_button_connecting_07_light = 2131231131;
			
			public const int ic_mr_button_connecting_08_dark = 2131231132;
			
			public const int ic_mr_button_connecting_08_light = 2131231133;
			
			public const int ic_mr_button_connecting_09_dark = 2131231134;
			
			public const int ic_mr_button_connecting_09_light = 2131231135;
			
			public const int ic_mr_button_connecting_10_dark = 2131231136;
			
			public const int ic_mr_button_connecting_10_light = 2131231137;
			
			public const int ic_mr_button_connecting_11_dark = 2131231138;
			
			public const int ic_mr_button_connecting_11_light = 2131231139;
			
			public const int ic_mr_button_connecting_12_dark = 2131231140;
			
			public const int ic_mr_button_connecting_12_light = 2131231141;
			
			public const int ic_mr_button_connecting_13_dark = 2131231142;
			
			public const int ic_mr_button_connecting_13_light = 2131231143;
			
			public const int ic_mr_button_connecting_14_dark = 2131231144;
			
			public const int ic_mr_button_connecting_14_light = 2131231145;
			
			public const int ic_mr_button_connecting_15_dark = 2131231146;
			
			public const int ic_mr_button_connecting_15_light = 2131231147;
			
			public const int ic_mr_button_connecting_16_dark = 2131231148;
			
			public const int ic_mr_button_connecting_16_light = 2131231149;
			
			public const int ic_mr_button_connecting_17_dark = 2131231150;
			
			public const int ic_mr_button_connecting_17_light = 2131231151;
			
			public const int ic_mr_button_connecting_18_dark = 2131231152;
			
			public const int ic_mr_button_connecting_18_light = 2131231153;
			
			public const int ic_mr_button_connecting_19_dark = 2131231154;
			
			public const int ic_mr_button_connecting_19_light = 2131231155;
			
			public const int ic_mr_button_connecting_20_dark = 2131231156;
			
			public const int ic_mr_button_connecting_20_light = 2131231157;
			
			public const int ic_mr_button_connecting_21_dark = 2131231158;
			
			public const int ic_mr_button_connecting_21_light = 2131231159;
			
			public const int ic_mr_button_connecting_22_dark = 2131231160;
			
			public const int ic_mr_button_connecting_22_light = 2131231161;
			
			public const int ic_mr_button_connecting_23_dark = 2131231162;
			
			public const int ic_mr_button_connecting_23_light = 2131231163;
			
			public const int ic_mr_button_connecting_24_dark = 2131231164;
			
			public const int ic_mr_button_connecting_24_light = 2131231165;
			
			public const int ic_mr_button_connecting_25_dark = 2131231166;
			
			public const int ic_mr_button_connecting_25_light = 2131231167;
			
			public const int ic_mr_button_connecting_26_dark = 2131231168;
			
			public const int ic_mr_button_connecting_26_light = 2131231169;
			
			public const int ic_mr_button_connecting_27_dark = 2131231170;
			
			public const int ic_mr_button_connecting_27_light = 2131231171;
			
			public const int ic_mr_button_connecting_28_dark = 2131231172;
			
			public const int ic_mr_button_connecting_28_light = 2131231173;
			
			public const int ic_mr_button_connecting_29_dark = 2131231174;
			
			public const int ic_mr_button_connecting_29_light = 2131231175;
			
			public const int ic_mr_button_connecting_30_dark = 2131231176;
			
			public const int ic_mr_button_connecting_30_light = 2131231177;
			
			public const int ic_mr_button_disabled_dark = 2131231178;
			
			public const int ic_mr_button_disabled_light = 2131231179;
			
			public const int ic_mr_button_disconnected_dark = 2131231180;
			
			public const int ic_mr_button_disconnected_light = 2131231181;
			
			public const int ic_mr_button_grey = 2131231182;
			
			public const int ic_mtrl_checked_circle = 2131231183;
			
			public const int ic_mtrl_chip_checked_black = 2131231184;
			
			public const int ic_mtrl_chip_checked_circle = 2131231185;
			
			public const int ic_mtrl_chip_close_circle = 2131231186;
			
			public const int ic_stat_notify = 2131231187;
			
			public const int ic_successstatus = 2131231188;
			
			public const int ic_unchecked_checkbox = 2131231189;
			
			public const int ic_vol_mute = 2131231190;
			
			public const int ic_vol_type_speaker_dark = 2131231191;
			
			public const int ic_vol_type_speaker_group_dark = 2131231192;
			
			public const int ic_vol_type_speaker_group_light = 2131231193;
			
			public const int ic_vol_type_speaker_light = 2131231194;
			
			public const int ic_vol_type_tv_dark = 2131231195;
			
			public const int ic_vol_type_tv_light = 2131231196;
			
			public const int ic_vol_unmute = 2131231197;
			
			public const int Icon7Display = 2131231198;
			
			public const int IconAbout = 2131231199;
			
			public const int IconActivity = 2131231200;
			
			public const int IconActivityBlack = 2131231201;
			
			public const int IconActivityGrey = 2131231202;
			
			public const int IconActivityTab = 2131231203;
			
			public const int IconACvoltage = 2131231204;
			
			public const int IconACwattage = 2131231205;
			
			public const int IconAddAreas = 2131231206;
			
			public const int IconAddress = 2131231207;
			
			public const int IconAddressGray = 2131231208;
			
			public const int IconAddWaypoint = 2131231209;
			
			public const int IconAddWaypointWhite = 2131231210;
			
			public const int IconArea = 2131231211;
			
			public const int IconAreaMeasurement = 2131231212;
			
			public const int IconAreasEmptyState = 2131231213;
			
			public const int IconArrowRight = 2131231214;
			
			public const int IconAttendees = 2131231215;
			
			public const int IconBack = 2131231216;
			
			public const int IconBackArrow = 2131231217;
			
			public const int IconBackArrowBlack = 2131231218;
			
			public const int IconBackBlack = 2131231219;
			
			public const int IconBadgeScan = 2131231220;
			
			public const int IconCalendar = 2131231221;
			
			public const int IconCenterOnMyATV = 2131231222;
			
			public const int IconCenterOnMyBike = 2131231223;
			
			public const int IconCenterOnMyORV = 2131231224;
			
			public const int IconCenterOnMySled = 2131231225;
			
			public const int IconCenterOnMySlingshot = 2131231226;
			
			public const int IconCheckIn = 2131231227;
			
			public const int IconCheckmark = 2131231228;
			
			public const int IconCheckmarkWhite = 2131231229;
			
			public const int IconClock = 2131231230;
			
			public const int IconClose = 2131231231;
			
			public const int IconCollectionEmptyState = 2131231232;
			
			public const int IconCommented = 2131231233;
			
			public const int IconComments = 2131231234;
			
			public const int IconCompass = 2131231235;
			
			public const int IconConditions = 2131231236;
			
			public const int IconConnectedWaves = 2131231237;
			
			public const int IconCreateArea = 2131231238;
			
			public const int IconCreateCollection = 2131231239;
			
			public const int IconCustomizeLook = 2131231240;
			
			public const int IconDCvoltage = 2131231241;
			
			public const int IconDelete = 2131231242;
			
			public const int icondeleteblack = 2131231243;
			
			public const int IconDeviceProfileATV = 2131231244;
			
			public const int IconDeviceProfileBike = 2131231245;
			
			public const int IconDeviceProfileGeneral = 2131231246;
			
			public const int IconDeviceProfileRanger = 2131231247;
			
			public const int IconDeviceProfileRZR = 2131231248;
			
			public const int IconDeviceProfileSlingshot = 2131231249;
			
			public const int IconDeviceProfileSnow = 2131231250;
			
			public const int IconDeviceProfileXpedition = 2131231251;
			
			public const int IconDisplay5 = 2131231252;
			
			public const int IconDisplay7button = 2131231253;
			
			public const int IconDisplayB1 = 2131231254;
			
			public const int IconDistance = 2131231255;
			
			public const int iconDistanceRidePlanning = 2131231256;
			
			public const int IconDownload = 2131231257;
			
			public const int IconDuration = 2131231258;
			
			public const int IconElevation = 2131231259;
			
			public const int IconEmail = 2131231260;
			
			public const int IconEmailGray = 2131231261;
			
			public const int IconEmptyCondition = 2131231262;
			
			public const int IconEngineRPM = 2131231263;
			
			public const int IconEngineTemp = 2131231264;
			
			public const int IconEvent = 2131231265;
			
			public const int IconEventBlack = 2131231266;
			
			public const int IconEventCircle = 2131231267;
			
			public const int IconEventGrey = 2131231268;
			
			public const int IconEventTab = 2131231269;
			
			public const int IconExitApp = 2131231270;
			
			public const int IconExitAppWhite = 2131231271;
			
			public const int IconExplore = 2131231272;
			
			public const int IconExploreEvents = 2131231273;
			
			public const int IconExploreGroups = 2131231274;
			
			public const int IconExplorePlaces = 2131231275;
			
			public const int IconExploreRides = 2131231276;
			
			public const int IconExploreTab = 2131231277;
			
			public const int IconFeedsportOffroad = 2131231278;
			
			public const int IconFeedsportPlaceholder = 2131231279;
			
			public const int IconFeedsportSnow = 2131231280;
			
			public const int IconFollowTheLeader = 2131231281;
			
			public const int IconFollowTheLeaderBlack = 2131231282;
			
			public const int IconFollowTheLeaderGray = 2131231283;
			
			public const int IconFuelLevel = 2131231284;
			
			public const int IconGeography = 2131231285;
			
			public const int IconGoodCondition = 2131231286;
			
			public const int IconGoodConditionComment = 2131231287;
			
			public const int IconGroup = 2131231288;
			
			public const int IconGroupRideBlue = 2131231289;
			
			public const int IconGroupRideBrown = 2131231290;
			
			public const int IconGroupRideDarkblue = 2131231291;
			
			public const int IconGroupRideDarkgreen = 2131231292;
			
			public const int IconGroupRideGold = 2131231293;
			
			public const int IconGroupRideGreen = 2131231294;
			
			public const int IconGroupRideOrange = 2131231295;
			
			public const int IconGroupRidePurple = 2131231296;
			
			public const int IconGroupRideRed = 2131231297;
			
			public const int IconGroupRideSalmon = 2131231298;
			
			public const int IconHazard = 2131231299;
			
			public const int IconHelp = 2131231300;
			
			public const int IconHide = 2131231301;
			
			public const int IconHideGray = 2131231302;
			
			public const int IconHomePageVehicleSwitch = 2131231303;
			
			public const int IconHomeVehicleSelection = 2131231304;
			
			public const int IconInformation = 2131231305;
			
			public const int IconInformationGray = 2131231306;
			
			public const int IconLayers = 2131231307;
			
			public const int IconLeaveApp = 2131231308;
			
			public const int IconLike = 2131231309;
			
			public const int IconLikeBlack = 2131231310;
			
			public const int IconLiked = 2131231311;
			
			public const int IconLikedBlack = 2131231312;
			
			public const int IconLikedGray = 2131231313;
			
			public const int IconLikeGray = 2131231314;
			
			public const int IconLocateOnMap = 2131231315;
			
			public const int IconLocateOnMapWhite = 2131231316;
			
			public const int IconLocation = 2131231317;
			
			public const int IconLocationAlertPending = 2131231318;
			
			public const int IconLocked = 2131231319;
			
			public const int IconMaintenance = 2131231320;
			
			public const int IconMapMenuConditions = 2131231321;
			
			public const int IconMessage = 2131231322;
			
			public const int IconMessageGray = 2131231323;
			
			public const int IconMic = 2131231324;
			
			public const int IconMore = 2131231325;
			
			public const int IconMoreVerticalWhite = 2131231326;
			
			public const int IconMyATVSmall = 2131231327;
			
			public const int IconMyBikeSmall = 2131231328;
			
			public const int IconMyORVSmall = 2131231329;
			
			public const int IconMySledSmall = 2131231330;
			
			public const int IconMySlingshotSmall = 2131231331;
			
			public const int IconNoSignal = 2131231332;
			
			public const int IconNotVerified = 2131231333;
			
			public const int IconOffbrand = 2131231334;
			
			public const int IconOffroadtrailsClosed = 2131231335;
			
			public const int IconOffroadtrailsDRPaved = 2131231336;
			
			public const int IconOffroadtrailsDRPavedSat = 2131231337;
			
			public const int IconOffroadtrailsDRUnpaved = 2131231338;
			
			public const int IconOffroadtrailsDRUnpavedSat = 2131231339;
			
			public const int IconOffroadtrailsUnmaintained = 2131231340;
			
			public const int IconOffroadtrailsUnmaintainedSat = 2131231341;
			
			public const int IconOkayCondition = 2131231342;
			
			public const int IconOkayConditionComment = 2131231343;
			
			public const int IconOpenArea = 2131231344;
			
			public const int IconOpenAreaSNO = 2131231345;
			
			public const int iconOwnersManual = 2131231346;
			
			public const int IconPhone = 2131231347;
			
			public const int IconPhoneGray = 2131231348;
			
			public const int IconPlaceholderEvent = 2131231349;
			
			public const int IconPlaceholderMap = 2131231350;
			
			public const int IconPlaceholderMapWide = 2131231351;
			
			public const int IconPlaceholderPhoto = 2131231352;
			
			public const int IconPlanEvent = 2131231353;
			
			public const int IconPlanEventGrey = 2131231354;
			
			public const int IconPlannedRideWhite = 2131231355;
			
			public const int IconPlanRide = 2131231356;
			
			public const int iconPlayButton = 2131231357;
			
			public const int IconPlus = 2131231358;
			
			public const int IconPoorCondition = 2131231359;
			
			public const int IconPoorConditionComment = 2131231360;
			
			public const int IconPowerOutput = 2131231361;
			
			public const int IconRating = 2131231362;
			
			public const int IconRideAlwaysVisible = 2131231363;
			
			public const int IconRideAnnotation = 2131231364;
			
			public const int IconRideArea = 2131231365;
			
			public const int IconRideAreaORV = 2131231366;
			
			public const int IconRideAreaSNO = 2131231367;
			
			public const int IconRideLocationThumb = 2131231368;
			
			public const int IconRideNotAlwaysVisible = 2131231369;
			
			public const int IconRideStats = 2131231370;
			
			public const int IconRoute = 2131231371;
			
			public const int IconRouteEmptyState = 2131231372;
			
			public const int IconRouteStep = 2131231373;
			
			public const int IconRunTime = 2131231374;
			
			public const int IconSaved = 2131231375;
			
			public const int IconSavedBlack = 2131231376;
			
			public const int IconSavedGray = 2131231377;
			
			public const int IconSavedTab = 2131231378;
			
			public const int IconSavedWhite = 2131231379;
			
			public const int IconSearch = 2131231380;
			
			public const int IconSelect = 2131231381;
			
			public const int IconSend = 2131231382;
			
			public const int IconSendDisabled = 2131231383;
			
			public const int IconSendToVehicle = 2131231384;
			
			public const int IconService = 2131231385;
			
			public const int iconServiceSupport = 2131231386;
			
			public const int IconShare = 2131231387;
			
			public const int IconShareGray = 2131231388;
			
			public const int iconShoppingCart = 2131231389;
			
			public const int IconShow = 2131231390;
			
			public const int IconShowGray = 2131231391;
			
			public const int IconSlingshotVin = 2131231392;
			
			public const int IconSmartPhone = 2131231393;
			
			public const int iconSnapRide = 2131231394;
			
			public const int iconSnapRideOff = 2131231395;
			
			public const int iconSnapTrail = 2131231396;
			
			public const int iconSnapTrailOff = 2131231397;
			
			public const int IconSnowtrailsClubtrail = 2131231398;
			
			public const int IconSnowtrailsClubtrailSat = 2131231399;
			
			public const int IconSnowtrailsTrail = 2131231400;
			
			public const int IconSnowtrailsTrailSat = 2131231401;
			
			public const int IconSnowtrailsTrunk = 2131231402;
			
			public const int IconSnowtrailsTrunkSat = 2131231403;
			
			public const int IconSnowtrailsUnmaintained = 2131231404;
			
			public const int IconSpeed = 2131231405;
			
			public const int IconSportORV_Off = 2131231406;
			
			public const int IconSportORV_On = 2131231407;
			
			public const int IconSportSNO_Off = 2131231408;
			
			public const int IconSportSNO_On = 2131231409;
			
			public const int IconStarEmpty = 2131231410;
			
			public const int IconStarFull = 2131231411;
			
			public const int IconStarFullGold = 2131231412;
			
			public const int IconStarHalf = 2131231413;
			
			public const int IconStarHalfGold = 2131231414;
			
			public const int IconStarSelectedLarge = 2131231415;
			
			public const int IconStartTracking = 2131231416;
			
			public const int IconStarUnselectedLarge = 2131231417;
			
			public const int IconStopTracking = 2131231418;
			
			public const int IconSync = 2131231419;
			
			public const int IconSyncToVehicle = 2131231420;
			
			public const int IconSyncToVehicleDone = 2131231421;
			
			public const int iconTabBarDealers = 2131231422;
			
			public const int iconTabBarGarage = 2131231423;
			
			public const int iconTabBarGroupRide = 2131231424;
			
			public const int iconTabBarRides = 2131231425;
			
			public const int IconTabsAreas = 2131231426;
			
			public const int IconTabsCollections = 2131231427;
			
			public const int IconTabsPlaces = 2131231428;
			
			public const int IconTabsRides = 2131231429;
			
			public const int IconTabsRoutes = 2131231430;
			
			public const int IconThisphone = 2131231431;
			
			public const int IconToolbarBack = 2131231432;
			
			public const int IconToolbarCancel = 2131231433;
			
			public const int IconToolbarPencil = 2131231434;
			
			public const int IconToolbarPlus = 2131231435;
			
			public const int IconToolbarRideTypeORV = 2131231436;
			
			public const int IconToolbarRideTypeSNO = 2131231437;
			
			public const int IconToolbarTrackerProfile = 2131231438;
			
			public const int IconToolbarTrackerStatus = 2131231439;
			
			public const int IconTrack = 2131231440;
			
			public const int IconTrackedRide = 2131231441;
			
			public const int IconTrackRideWhite = 2131231442;
			
			public const int IconUnlocked = 2131231443;
			
			public const int IconUnsaved = 2131231444;
			
			public const int IconUnsavedBlack = 2131231445;
			
			public const int IconUnsavedGray = 2131231446;
			
			public const int IconUserBlue = 2131231447;
			
			public const int IconUserBrown = 2131231448;
			
			public const int IconUserDarkBlue = 2131231449;
			
			public const int IconUserDarkGreen = 2131231450;
			
			public const int IconUserGold = 2131231451;
			
			public const int IconUserGray = 2131231452;
			
			public const int IconUserGreen = 2131231453;
			
			public const int IconUserOrange = 2131231454;
			
			public const int IconUserPurple = 2131231455;
			
			public const int IconUserRed = 2131231456;
			
			public const int IconUserSalmon = 2131231457;
			
			public const int IconVehicleConnecting = 2131231458;
			
			public const int IconVehicleConnection = 2131231459;
			
			public const int IconVehicleDisconnection = 2131231460;
			
			public const int IconVehicleEngine = 2131231461;
			
			public const int IconVehicleGaugeBattery = 2131231462;
			
			public const int IconVehicleGaugeFuel = 2131231463;
			
			public const int IconVehicleGaugeGrayBattery = 2131231464;
			
			public const int IconVehicleGaugeGrayFuel = 2131231465;
			
			public const int IconVehicleGaugeGrayOil = 2131231466;
			
			public const int IconVehicleGaugeGrayTires = 2131231467;
			
			public const int IconVehicleGaugeOil = 2131231468;
			
			public const int IconVehicleGaugeTires = 2131231469;
			
			public const int IconVehicleHeroDefault = 2131231470;
			
			public const int IconVehicleOdometer = 2131231471;
			
			public const int IconVehicleWrench = 2131231472;
			
			public const int IconWakeBlack = 2131231473;
			
			public const int IconWakeGray = 2131231474;
			
			public const int IconWakeWhite = 2131231475;
			
			public const int IconWarning = 2131231476;
			
			public const int IconWarningStrike = 2131231477;
			
			public const int IconWarningStroke = 2131231478;
			
			public const int IconWarningTintable = 2131231479;
			
			public const int IconWarningTriangle = 2131231480;
			
			public const int IconWaypoint = 2131231481;
			
			public const int IconWaypointBlack = 2131231482;
			
			public const int IconWaypointEmptyState = 2131231483;
			
			public const int IconWebsite = 2131231484;
			
			public const int IconWebsiteGray = 2131231485;
			
			public const int IconYou = 2131231486;
			
			public const int IconYourRides = 2131231487;
			
			public const int IconYouthSyncBlue = 2131231488;
			
			public const int IconYouthSyncBluetoothBlue = 2131231489;
			
			public const int IconYouthSyncGray = 2131231490;
			
			public const int IgnitionSecurityBadgeLoadingIcon = 2131231491;
			
			public const int IgnitionSecurityBadgeOffIcon = 2131231492;
			
			public const int IgnitionSecurityBadgeOffPendingIcon = 2131231493;
			
			public const int IgnitionSecurityBadgeOnIcon = 2131231494;
			
			public const int IgnitionSecurityBadgeOnPendingIcon = 2131231495;
			
			public const int IgnitionSecurityBadgePendingOffIcon = 2131231496;
			
			public const int IgnitionSecurityBadgePendingOnIcon = 2131231497;
			
			public const int IgnitionSecurityIcon = 2131231498;
			
			public const int IgnitionSecurityLoadingIcon = 2131231499;
			
			public const int IgnitionSecurityLoadingMapIcon = 2131231500;
			
			public const int IgnitionSecurityOffIcon = 2131231501;
			
			public const int IgnitionSecurityOffMapIcon = 2131231502;
			
			public const int IgnitionSecurityOffPendingIcon = 2131231503;
			
			public const int IgnitionSecurityOffPendingMapIcon = 2131231504;
			
			public const int IgnitionSecurityOnIcon = 2131231505;
			
			public const int IgnitionSecurityOnMapIcon = 2131231506;
			
			public const int IgnitionSecurityOnPendingIcon = 2131231507;
			
			public const int IgnitionSecurityOnPendingMapIcon = 2131231508;
			
			public const int IndianTag = 2131231509;
			
			public const int LeftScrollArrow = 2131231510;
			
			public const int location_blue = 2131231511;
			
			public const int location_brown = 2131231512;
			
			public const int location_darkblue = 2131231513;
			
			public const int location_darkgreen = 2131231514;
			
			public const int location_gold = 2131231515;
			
			public const int location_green = 2131231516;
			
			public const int location_orange = 2131231517;
			
			public const int location_purple = 2131231518;
			
			public const int location_red = 2131231519;
			
			public const int location_salmon = 2131231520;
			
			public const int LocationAlertActive = 2131231521;
			
			public const int LocationAlertOff = 2131231522;
			
			public const int LocationAlertOn = 2131231523;
			
			public const int LocationAlertOnPending = 2131231524;
			
			public const int logoBig = 2131231525;
			
			public const int LogoForMap = 2131231526;
			
			public const int ManageVehicleIcon = 2131231527;
			
			public const int mapbox_compass_icon = 2131231528;
			
			public const int mapbox_info_bg_selector = 2131231529;
			
			public const int mapbox_info_icon_default = 2131231530;
			
			public const int mapbox_info_icon_selected = 2131231531;
			
			public const int mapbox_logo_helmet = 2131231532;
			
			public const int mapbox_logo_icon = 2131231533;
			
			public const int mapbox_marker_icon_default = 2131231534;
			
			public const int mapbox_markerview_icon_default = 2131231535;
			
			public const int mapbox_mylocation_bg_shape = 2131231536;
			
			public const int mapbox_mylocation_icon_bearing = 2131231537;
			
			public const int mapbox_mylocation_icon_default = 2131231538;
			
			public const int mapbox_popup_window_transparent = 2131231539;
			
			public const int mapbox_rounded_corner = 2131231540;
			
			public const int mapbox_user_bearing_icon = 2131231541;
			
			public const int mapbox_user_icon = 2131231542;
			
			public const int mapbox_user_icon_shadow = 2131231543;
			
			public const int mapbox_user_icon_stale = 2131231544;
			
			public const int mapbox_user_puck_icon = 2131231545;
			
			public const int mapbox_user_stroke_icon = 2131231546;
			
			public const int MapLegendPreview = 2131231547;
			
			public const int MapLegendPreviewSatellite = 2131231548;
			
			public const int MapLegendTab = 2131231549;
			
			public const int material_cursor_drawable = 2131231550;
			
			public const int material_ic_calendar_black_24dp = 2131231551;
			
			public const int material_ic_clear_black_24dp = 2131231552;
			
			public const int material_ic_edit_black_24dp = 2131231553;
			
			public const int material_ic_keyboard_arrow_left_black_24dp = 2131231554;
			
			public const int material_ic_keyboard_arrow_next_black_24dp = 2131231555;
			
			public const int material_ic_keyboard_arrow_previous_black_24dp = 2131231556;
			
			public const int material_ic_keyboard_arrow_right_black_24dp = 2131231557;
			
			public const int material_ic_menu_arrow_down_black_24dp = 2131231558;
			
			public const int material_ic_menu_arrow_up_black_24dp = 2131231559;
			
			public const int MaterialActivityIndicatorBackground = 2131231560;
			
			public const int MaterialProgressBar = 2131231561;
			
			public const int md_ambient_shadow_z10_x2 = 2131231562;
			
			public const int md_ambient_shadow_z11_x2 = 2131231563;
			
			public const int md_ambient_shadow_z12_x2 = 2131231564;
			
			public const int md_ambient_shadow_z13_x2 = 2131231565;
			
			public const int md_ambient_shadow_z14_x2 = 2131231566;
			
			public const int md_ambient_shadow_z15_x2 = 2131231567;
			
			public const int md_ambient_shadow_z16_x2 = 2131231568;
			
			public const int md_ambient_shadow_z17_x2 = 2131231569;
			
			public const int md_ambient_shadow_z18_x2 = 2131231570;
			
			public const int md_ambient_shadow_z1_x2 = 2131231571;
			
			public const int md_ambient_shadow_z2_x2 = 2131231572;
			
			public const int md_ambient_shadow_z3_x2 = 2131231573;
			
			public const int md_ambient_shadow_z4_x2 = 2131231574;
			
			public const int md_ambient_shadow_z5_x2 = 2131231575;
			
			public const int md_ambient_shadow_z6_x2 = 2131231576;
			
			public const int md_ambient_shadow_z7_x2 = 2131231577;
			
			public const int md_ambient_shadow_z8_x2 = 2131231578;
			
			public const int md_ambient_shadow_z9_x2 = 2131231579;
			
			public const int md_close_banner = 2131231580;
			
			public const int md_form_x_button = 2131231581;
			
			public const int md_logo_power_by = 2131231582;
			
			public const int md_place_holder_image = 2131231583;
			
			public const int md_spot_shadow_z10_x2 = 2131231584;
			
			public const int md_spot_shadow_z11_x2 = 2131231585;
			
			public const int md_spot_shadow_z12_x2 = 2131231586;
			
			public const int md_spot_shadow_z13_x2 = 2131231587;
			
			public const int md_spot_shadow_z14_x2 = 2131231588;
			
			public const int md_spot_shadow_z15_x2 = 2131231589;
			
			public const int md_spot_shadow_z16_x2 = 2131231590;
			
			public const int md_spot_shadow_z17_x2 = 2131231591;
			
			public const int md_spot_shadow_z18_x2 = 2131231592;
			
			public const int md_spot_shadow_z1_x2 = 2131231593;
			
			public const int md_spot_shadow_z2_x2 = 2131231594;
			
			public const int md_spot_shadow_z3_x2 = 2131231595;
			
			public const int md_spot_shadow_z4_x2 = 2131231596;
			
			public const int md_spot_shadow_z5_x2 = 2131231597;
			
			public const int md_spot_shadow_z6_x2 = 2131231598;
			
			public const int md_spot_shadow_z7_x2 = 2131231599;
			
			public const int md_spot_shadow_z8_x2 = 2131231600;
			
			public const int md_spot_shadow_z9_x2 = 2131231601;
			
			public const int medallia_bottom_shadow = 2131231602;
			
			public const int medallia_top_shadow = 2131231603;
			
			public const int menu_icon = 2131231604;
			
			public const int menu_icon_notification = 2131231605;
			
			public const int mr_button_connected_dark = 2131231606;
			
			public const int mr_button_connected_light = 2131231607;
			
			public const int mr_button_connecting_dark = 2131231608;
			
			public const int mr_button_connecting_light = 2131231609;
			
			public const int mr_button_dark = 2131231610;
			
			public const int mr_button_dark_static = 2131231611;
			
			public const int mr_button_light = 2131231612;
			
			public const int mr_button_light_static = 2131231613;
			
			public const int mr_cast_checkbox = 2131231614;
			
			public const int mr_cast_group_seekbar_track = 2131231615;
			
			public const int mr_cast_mute_button = 2131231616;
			
			public const int mr_cast_route_seekbar_track = 2131231617;
			
			public const int mr_cast_stop = 2131231618;
			
			public const int mr_cast_thumb = 2131231619;
			
			public const int mr_dialog_close_dark = 2131231620;
			
			public const int mr_dialog_close_light = 2131231621;
			
			public const int mr_dialog_material_background_dark = 2131231622;
			
			public const int mr_dialog_material_background_light = 2131231623;
			
			public const int mr_group_collapse = 2131231624;
			
			public const int mr_group_expand = 2131231625;
			
			public const int mr_media_pause_dark = 2131231626;
			
			public const int mr_media_pause_light = 2131231627;
			
			public const int mr_media_play_dark = 2131231628;
			
			public const int mr_media_play_light = 2131231629;
			
			public const int mr_media_stop_dark = 2131231630;
			
			public const int mr_media_stop_light = 2131231631;
			
			public const int mr_vol_type_audiotrack_dark = 2131231632;
			
			public const int mr_vol_type_audiotrack_light = 2131231633;
			
			public const int mtrl_dialog_background = 2131231634;
			
			public const int mtrl_dropdown_arrow = 2131231635;
			
			public const int mtrl_ic_arrow_drop_down = 2131231636;
			
			public const int mtrl_ic_arrow_drop_up = 2131231637;
			
			public const int mtrl_ic_cancel = 2131231638;
			
			public const int mtrl_ic_error = 2131231639;
			
			public const int mtrl_navigation_bar_item_background = 2131231640;
			
			public const int mtrl_popupmenu_background = 2131231641;
			
			public const int mtrl_popupmenu_background_dark = 2131231642;
			
			public const int mtrl_tabs_default_indicator = 2131231643;
			
			public const int Mud = 2131231644;
			
			public const int NationalParkService = 2131231645;
			
			public const int navigation_empty_icon = 2131231646;
			
			public const int Next = 2131231647;
			
			public const int notification_action_background = 2131231648;
			
			public const int notification_bg = 2131231649;
			
			public const int notification_bg_low = 2131231650;
			
			public const int notification_bg_low_normal = 2131231651;
			
			public const int notification_bg_low_pressed = 2131231652;
			
			public const int notification_bg_normal = 2131231653;
			
			public const int notification_bg_normal_pressed = 2131231654;
			
			public const int notification_icon_background = 2131231655;
			
			public const int notification_template_icon_bg = 2131231656;
			
			public const int notification_template_icon_low_bg = 2131231657;
			
			public const int notification_tile_bg = 2131231658;
			
			public const int notify_panel_notification_icon_bg = 2131231659;
			
			public const int odometer = 2131231660;
			
			public const int ohmIcon = 2131231661;
			
			public const int ohmLine = 2131231662;
			
			public const int ohmSatIcon = 2131231663;
			
			public const int ohmSatLine = 2131231664;
			
			public const int ohmVehicle = 2131231665;
			
			public const int OilChange = 2131231666;
			
			public const int openArea = 2131231667;
			
			public const int openAreaSat = 2131231668;
			
			public const int openAreaSnow = 2131231669;
			
			public const int Pallet = 2131231670;
			
			public const int Parking = 2131231671;
			
			public const int PicnicArea = 2131231672;
			
			public const int PlayArrow = 2131231673;
			
			public const int plow = 2131231674;
			
			public const int plowDown = 2131231675;
			
			public const int plowUp = 2131231676;
			
			public const int PoiBank = 2131231677;
			
			public const int PoiBar = 2131231678;
			
			public const int PoiBusiness = 2131231679;
			
			public const int PoiCampground = 2131231680;
			
			public const int PoiFood = 2131231681;
			
			public const int PoiFuel = 2131231682;
			
			public const int PoiGas = 2131231683;
			
			public const int PoiHealth = 2131231684;
			
			public const int PoiLodging = 2131231685;
			
			public const int PoiMedical = 2131231686;
			
			public const int PoiOther = 2131231687;
			
			public const int PoiPark = 2131231688;
			
			public const int PoiParking = 2131231689;
			
			public const int PoiShopping = 2131231690;
			
			public const int PoiWaypointBeach = 2131231691;
			
			public const int PoiWaypointBridge = 2131231692;
			
			public const int PoiWaypointCamping = 2131231693;
			
			public const int PoiWaypointDrinking_water = 2131231694;
			
			public const int PoiWaypointEvac = 2131231695;
			
			public const int PoiWaypointFishing = 2131231696;
			
			public const int PoiWaypointFood = 2131231697;
			
			public const int PoiWaypointForest = 2131231698;
			
			public const int PoiWaypointGas = 2131231699;
			
			public const int PoiWaypointGate = 2131231700;
			
			public const int PoiWaypointHazzard = 2131231701;
			
			public const int PoiWaypointHistoric_site = 2131231702;
			
			public const int PoiWaypointIce_fishing = 2131231703;
			
			public const int PoiWaypointJunction = 2131231704;
			
			public const int PoiWaypointLodging = 2131231705;
			
			public const int PoiWaypointMeadow = 2131231706;
			
			public const int PoiWaypointMud = 2131231707;
			
			public const int PoiWaypointParking = 2131231708;
			
			public const int PoiWaypointPicnic_area = 2131231709;
			
			public const int PoiWaypointRestrooms = 2131231710;
			
			public const int PoiWaypointRv_parking = 2131231711;
			
			public const int PoiWaypointScenic = 2131231712;
			
			public const int PoiWaypointSkiing = 2131231713;
			
			public const int PoiWaypointStream_crossing = 2131231714;
			
			public const int PoiWaypointStructure = 2131231715;
			
			public const int PoiWaypointSummit = 2131231716;
			
			public const int PoiWaypointSwimming = 2131231717;
			
			public const int PoiWaypointTrailhead = 2131231718;
			
			public const int PoiWaypointVehicle = 2131231719;
			
			public const int PoiWaypointWash = 2131231720;
			
			public const int PoiWaypointWater = 2131231721;
			
			public const int preference_list_divider_material = 2131231722;
			
			public const int Prev = 2131231723;
			
			public const int PrivacySettingsIcon = 2131231724;
			
			public const int PrivateLand = 2131231725;
			
			public const int PromoGroupRide = 2131231726;
			
			public const int PublicWaypointDefault = 2131231727;
			
			public const int radioSelected = 2131231728;
			
			public const int radioSelectedSemi = 2131231729;
			
			public const int radioUnselected = 2131231730;
			
			public const int RCPlusCheckInMsg = 2131231731;
			
			public const int RCPlusDTC = 2131231732;
			
			public const int RCPlusGroupRide = 2131231733;
			
			public const int RCPlusLocationAlerts = 2131231734;
			
			public const int RCPlusMaintenance = 2131231735;
			
			public const int RCPlusPostRideReport = 2131231736;
			
			public const int RCPlusRideTracking = 2131231737;
			
			public const int RCPlusVehicleHealth = 2131231738;
			
			public const int RCPlusVehicleLocator = 2131231739;
			
			public const int records = 2131231740;
			
			public const int RemoteFeaturesOption3 = 2131231741;
			
			public const int RemoteVehicle = 2131231742;
			
			public const int Restrooms = 2131231743;
			
			public const int RideCommandDisplay = 2131231744;
			
			public const int RideCommandLogo = 2131231745;
			
			public const int RideCommandPlusActive = 2131231746;
			
			public const int RideCommandPlusFailed = 2131231747;
			
			public const int RideTypeSelectORV = 2131231748;
			
			public const int RideTypeSelectSNO = 2131231749;
			
			public const int roundedbg = 2131231750;
			
			public const int roundedbgdark = 2131231751;
			
			public const int RoundGauge = 2131231752;
			
			public const int rov50Icon = 2131231753;
			
			public const int rov50Line = 2131231754;
			
			public const int rov50SatIcon = 2131231755;
			
			public const int rov50SatLine = 2131231756;
			
			public const int rov50Vehicle = 2131231757;
			
			public const int rovIcon = 2131231758;
			
			public const int rovLine = 2131231759;
			
			public const int rovSatIcon = 2131231760;
			
			public const int rovSatLine = 2131231761;
			
			public const int rovVehicle = 2131231762;
			
			public const int ScenicArea = 2131231763;
			
			public const int ServiceIcon = 2131231764;
			
			public const int shadow_default = 2131231765;
			
			public const int shapes_arrows_disclosure = 2131231766;
			
			public const int shapes_arrows_expanded = 2131231767;
			
			public const int Share = 2131231768;
			
			public const int SharingWaves = 2131231769;
			
			public const int Shelter = 2131231770;
			
			public const int ShowDealer = 2131231771;
			
			public const int ShowOnMap = 2131231772;
			
			public const int SideDrawerBackgroundORV = 2131231773;
			
			public const int SilhouetteACE = 2131231774;
			
			public const int SilhouetteGEM = 2131231775;
			
			public const int SilhouetteIND = 2131231776;
			
			public const int SilhouetteMotorcycle = 2131231777;
			
			public const int SilhouetteORV = 2131231778;
			
			public const int SilhouetteOther = 2131231779;
			
			public const int SilhouetteRGR = 2131231780;
			
			public const int SilhouetteRZR = 2131231781;
			
			public const int SilhouetteSLG = 2131231782;
			
			public const int SilhouetteSNO = 2131231783;
			
			public const int SilhouetteSnomobile = 2131231784;
			
			public const int SilhouetteSPT = 2131231785;
			
			public const int SilhouetteVIC = 2131231786;
			
			public const int SLG_VIN = 2131231787;
			
			public const int SnowConditionsMarker = 2131231788;
			
			public const int splash_screen = 2131231789;
			
			public const int SplashBackground = 2131231790;
			
			public const int SplashLogo = 2131231791;
			
			public const int SplashPoweredBy = 2131231792;
			
			public const int SponsorFood = 2131231793;
			
			public const int SponsorFuel = 2131231794;
			
			public const int SponsorLodging = 2131231795;
			
			public const int State = 2131231796;
			
			public const int StreamCrossing = 2131231797;
			
			public const int TabBarBattery = 2131231798;
			
			public const int TabBarCommunity = 2131231799;
			
			public const int TabBarDealers = 2131231800;
			
			public const int TabBarGarage = 2131231801;
			
			public const int TabBarGarageSnow = 2131231802;
			
			public const int TabBarGauges = 2131231803;
			
			public const int TabBarGroup = 2131231804;
			
			public const int TabBarHomeATV = 2131231805;
			
			public const int TabBarHomeFTR = 2131231806;
			
			public const int TabBarHomeGEM = 2131231807;
			
			public const int TabBarHomeGeneral = 2131231808;
			
			public const int TabBarHomeHeavyweight = 2131231809;
			
			public const int TabBarHomeMidsize = 2131231810;
			
			public const int TabBarHomeORV = 2131231811;
			
			public const int TabBarHomeRanger = 2131231812;
			
			public const int TabBarHomeRZR = 2131231813;
			
			public const int TabBarHomeSled = 2131231814;
			
			public const int TabBarHomeSlingshot = 2131231815;
			
			public const int TabBarHomeTimbersled = 2131231816;
			
			public const int TabBarMap = 2131231817;
			
			public const int TabBarMore = 2131231818;
			
			public const int TabBarRides = 2131231819;
			
			public const int TabBarStartTrack = 2131231820;
			
			public const int TabBarStopTrack = 2131231821;
			
			public const int TabBarYouth = 2131231822;
			
			public const int test_custom_background = 2131231823;
			
			public const int test_level_drawable = 2131231824;
			
			public const int Thanks = 2131231825;
			
			public const int ThumbsDown = 2131231826;
			
			public const int ThumbsUp = 2131231827;
			
			public const int toolbar_background = 2131231828;
			
			public const int tooltip_frame_dark = 2131231829;
			
			public const int tooltip_frame_light = 2131231830;
			
			public const int top_shadow = 2131231831;
			
			public const int TrackerProfileBackground = 2131231832;
			
			public const int Trailhead = 2131231833;
			
			public const int trailIcon = 2131231834;
			
			public const int TrailJunction = 2131231835;
			
			public const int trailLine = 2131231836;
			
			public const int trailSatIcon = 2131231837;
			
			public const int trailSatLine = 2131231838;
			
			public const int trunkIcon = 2131231839;
			
			public const int trunkLine = 2131231840;
			
			public const int trunkSatIcon = 2131231841;
			
			public const int trunkSatLine = 2131231842;
			
			public const int TutorialAccount = 2131231843;
			
			public const int TutorialCheckIn = 2131231844;
			
			public const int TutorialCommunity = 2131231845;
			
			public const int TutorialConnect = 2131231846;
			
			public const int TutorialCovidWarning = 2131231847;
			
			public const int TutorialFlyover = 2131231848;
			
			public const int TutorialGRandRTWelcomeCard = 2131231849;
			
			public const int TutorialGroupMessaging = 2131231850;
			
			public const int TutorialGroupRide = 2131231851;
			
			public const int TutorialIndFlyOver = 2131231852;
			
			public const int TutorialLandInfo = 2131231853;
			
			public const int TutorialLocation = 2131231854;
			
			public const int TutorialMaintenance = 2131231855;
			
			public const int TutorialMaintReminders = 2131231856;
			
			public const int TutorialMaps = 2131231857;
			
			public const int TutorialORVTabAccount = 2131231858;
			
			public const int TutorialORVTabCheckIn = 2131231859;
			
			public const int TutorialORVTabLandInfo = 2131231860;
			
			public const int TutorialORVTabLocAlerts = 2131231861;
			
			public const int TutorialORVTabMaintenance = 2131231862;
			
			public const int TutorialORVTabPlanRide = 2131231863;
			
			public const int TutorialORVTabRideTrack = 2131231864;
			
			public const int TutorialPlanning = 2131231865;
			
			public const int TutorialPlanRide = 2131231866;
			
			public const int TutorialRide = 2131231867;
			
			public const int TutorialRideCommandPlus = 2131231868;
			
			public const int TutorialRidePlanning = 2131231869;
			
			public const int TutorialTabAccount = 2131231870;
			
			public const int TutorialTabCommunity = 2131231871;
			
			public const int TutorialTabConnect = 2131231872;
			
			public const int TutorialTabIndFlyOver = 2131231873;
			
			public const int TutorialTabPlanning = 2131231874;
			
			public const int TutorialTabTracking = 2131231875;
			
			public const int TutorialTracking = 2131231876;
			
			public const int TutorialTriangle = 2131231877;
			
			public const int Unknown = 2131231878;
			
			public const int unmaintainedIcon = 2131231879;
			
			public const int unmaintainedLine = 2131231880;
			
			public const int unmaintainedSatIcon = 2131231881;
			
			public const int unmaintainedSatLine = 2131231882;
			
			public const int Up = 2131231883;
			
			public const int USForestService = 2131231884;
			
			public const int VehicleACE = 2131231885;
			
			public const int VehicleBackgroundDesert = 2131231886;
			
			public const int VehicleBackgroundUrban = 2131231887;
			
			public const int VehicleGEM = 2131231888;
			
			public const int vehicleGenerator = 2131231889;
			
			public const int VehicleGeneratorBlack = 2131231890;
			
			public const int VehicleGeneratorBlue = 2131231891;
			
			public const int VehicleHeroGradient = 2131231892;
			
			public const int VehicleIND = 2131231893;
			
			public const int Vehiclemotorcycle = 2131231894;
			
			public const int Vehicleorv = 2131231895;
			
			public const int VehiclePreviewPlaceholderImage = 2131231896;
			
			public const int VehicleRGR = 2131231897;
			
			public const int VehicleRZR = 2131231898;
			
			public const int VehicleSilhouetteGray = 2131231899;
			
			public const int VehicleSilhouetteGrayIND = 2131231900;
			
			public const int VehicleSilhouetteGrayORV = 2131231901;
			
			public const int VehicleSilhouetteGrayOutline = 2131231902;
			
			public const int VehicleSilhouetteGraySLG = 2131231903;
			
			public const int VehicleSLG = 2131231904;
			
			public const int VehicleSNO = 2131231905;
			
			public const int Vehiclesnowmobile = 2131231906;
			
			public const int VehicleSPT = 2131231907;
			
			public const int Vehicletrailer = 2131231908;
			
			public const int VehicleVIC = 2131231909;
			
			public const int VehicleWash = 2131231910;
			
			public const int VehicleYouthRanger = 2131231911;
			
			public const int verifyOwnership = 2131231912;
			
			public const int video_ridecommand = 2131231913;
			
			public const int vinLocation = 2131231914;
			
			public const int vinLocationSnow = 2131231915;
			
			public const int WalkthroughBattery = 2131231916;
			
			public const int WalkthroughMaintenance = 2131231917;
			
			public const int WalkthroughMap = 2131231918;
			
			public const int WalkthroughPerformance = 2131231919;
			
			public const int WalkthroughRides = 2131231920;
			
			public const int watermark = 2131231921;
			
			public const int Waypoint = 2131231922;
			
			public const int weather = 2131231923;
			
			public const int WelcomeWalkthroughArrow = 2131231924;
			
			public const int Wheel = 2131231925;
			
			public const int white_cursor = 2131231926;
			
			public const int Wilderness = 2131231927;
			
			public const int winch = 2131231928;
			
			public const int winchIn = 2131231929;
			
			public const int winchOut = 2131231930;
			
			public const int wrench = 2131231931;
			
			public const int CleanEditorBackgroundDrawable = 2131231932;
			
			public const int icBackBlack = 2131231933;
			
			public const int icon_remove_white_small = 2131231934;
			
			public const int navBarWithLogo = 2131231935;
			
			public const int push_small = 2131231936;
		}
		
		public partial class Dimension {
			public const int bottom_tab_text_size = 2131099800;
		}
		
		public partial class Id {
			public const int callout_text = 2131296400;
			
			public const int Map = 2131296401;
			
			public const int toolbar_actionbar = 2131296402;
		}
		
		public partial class Layout {
			public const int Map = 2131492900;
			
			public const int MapMarker = 2131492901;
		}
		
		public partial class Mipmap {
			public const int Icon = 2131558400;
		}
		
		public partial class String {
			public const int app_name = 2131820600;
			
			public const int default_notification_channel_id = 2131820601;
		}
		
		public partial class Style {
			
			static Style() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Style() {
			}
		}
	}
}
#pragma warning restore 1591
