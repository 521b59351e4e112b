/*
 * A view model for a drawer that shows one trail system's details and the current weather at its
 * location. OnNavigatedTo loads the trail system by key, then the configuration, and then asks
 * WeatherServiceClient for weather, filling plain string properties from the result. Nearly every
 * detail property is recomputed from TrailSystem on each read, and the TrailSystem setter raises
 * change notices for all of them. Area and Length also stay empty until the configuration has
 * loaded. Open or closed status compares the season's begin and end month and day with
 * CurrentDate, ignoring the year.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using DalleVik.Portable.Storage;
using DalleVik.Portable.Models;
using DalleVik.Portable.Services;
using XLabs.Platform.Device;
using Xamarin.Forms;
using TinyIoC;
using Acr.UserDialogs;
using Splat;

namespace DalleVik.Portable.PageModels
{
	/// <summary>
	/// The drawer view model logs through Splat's Log() extension, which IEnableLogger makes
	/// available.
	/// </summary>
	public class TrailSystemDrawerViewModel : DrawerViewModel, IEnableLogger
	{
		#region Fields

		ConfigurationRepository configRepository;
		/// <summary>
		/// Null until OnNavigatedTo loads it; Area and Length only check that it is present and
		/// return empty while it is null.
		/// </summary>
		Configuration configuration;
		/// <summary>
		/// Used both to display EventDate in the current culture and, with invariant culture in
		/// IsDefaultDate, to recognise the year-1 placeholder date.
		/// </summary>
		string defaultDateFormat;
		string defaultDateValue;
		TrailSystemRepository trailSystemRepository;
		WeatherServiceClient weatherServiceClient;

		#endregion

		public TrailSystemDrawerViewModel (ConfigurationRepository configRepository, IDisplay display, TrailSystemRepository trailSystemRepository,
		                                   WeatherServiceClient weatherServiceClient)
		{
			this.configRepository = configRepository;
			// Starts with an empty instance, because Contact reads TrailSystem.Contacts without a
			// null check.
			TrailSystem = new TrailSystem();
			this.trailSystemRepository = trailSystemRepository;
			defaultDateFormat = "MMMM d yyyy";
			defaultDateValue = "January 1 0001";
			// Captured once; TrailSystemIsOpen is judged against this value until CurrentDate is
			// assigned again.
			CurrentDate = DateTime.Now;

			// Registers the two values that are formatted through UserUnitsConverter with the base
			// class's UnitDependentProperties list.
			this.UnitDependentProperties.Add("Area");
			this.UnitDependentProperties.Add("Length");

			this.weatherServiceClient = weatherServiceClient;
		}

		#region Properties

		public string Address {
			get {
				return TrailSystem == null ? string.Empty : TrailSystem.Address == null ? string.Empty :
					TrailSystem.Address.AddressFormatted;
			}
		}

		public string AddressDescription {
			get {
				// For example, with no type set this yields "Trail System Address".
				return TrailSystemType + " Address";
			}
		}

		string weatherError;
		public string WeatherError {
			get { return weatherError; }
			set {
				// The equality guard skips redundant PropertyChanged events; each weather property
				// below follows the same pattern.
				if (object.Equals (weatherError, value))
					return;

				weatherError = value;
				RaisePropertyChanged ();
			}
		}

		string snowDepth;
		public string SnowDepth
		{
			get { return snowDepth; }
			set
			{
				if (object.Equals(snowDepth, value))
					return;

				snowDepth = value;
				RaisePropertyChanged();
			}
		}

		string snowDepthUnits;
		public string SnowDepthUnits
		{
			get { return snowDepthUnits; }
			set
			{
				if (object.Equals(snowDepthUnits, value))
					return;

				snowDepthUnits = value;
				RaisePropertyChanged();
			}
		}

		string rainFall;
		public string RainFall
		{
			get { return rainFall; }
			set
			{
				if (object.Equals(rainFall, value))
					return;

				rainFall = value;
				RaisePropertyChanged();
			}
		}

		string rainFallUnits;
		public string RainFallUnits
		{
			get { return rainFallUnits; }
			set
			{
				if (object.Equals(rainFallUnits, value))
					return;

				rainFallUnits = value;
				RaisePropertyChanged();
			}
		}

		string currentTemperature;
		public string CurrentTemperature
		{
			get { return currentTemperature; }
			set
			{
				if (object.Equals(currentTemperature, value))
					return;

				currentTemperature = value;
				RaisePropertyChanged();
			}
		}

		string sunRiseTime;
		public string SunRiseTime
		{
			get { return sunRiseTime; }
			set
			{
				if (object.Equals(sunRiseTime, value))
					return;

				sunRiseTime = value;
				RaisePropertyChanged();
			}
		}

		string sunRiseTimeUnits;
		public string SunRiseTimeUnits
		{
			get { return sunRiseTimeUnits; }
			set
			{
				if (object.Equals(sunRiseTimeUnits, value))
					return;

				sunRiseTimeUnits = value;
				RaisePropertyChanged();
			}
		}

		string sunSetTime;
		public string SunSetTime
		{
			get { return sunSetTime; }
			set
			{
				if (object.Equals(sunSetTime, value))
					return;

				sunSetTime = value;
				RaisePropertyChanged();
			}
		}

		string sunSetTimeUnits;
		public string SunSetTimeUnits
		{
			get { return sunSetTimeUnits; }
			set
			{
				if (object.Equals(sunSetTimeUnits, value))
					return;

				sunSetTimeUnits = value;
				RaisePropertyChanged();
			}
		}

		string currentConditions;
		public string CurrentConditions
		{
			get { return currentConditions; }
			set
			{
				if (object.Equals(currentConditions, value))
					return;

				currentConditions = value;
				RaisePropertyChanged();
			}
		}

		/// <summary>
		/// Each *Visible property below is derived from its text property, so whitespace-only text
		/// hides the item just as empty text does.
		/// </summary>
		public bool AddressVisible {
			get { return !String.IsNullOrWhiteSpace(Address); }
		}

		public string AdmissionFee {
			get {
				// Text appears only when AdmissionFeeExists is explicitly true; null and false
				// both give an empty string.
				return TrailSystem == null ? string.Empty : !TrailSystem.AdmissionFeeExists.HasValue ? string.Empty :
					!TrailSystem.AdmissionFeeExists.Value ? string.Empty : "There is an admission fee";
			}
		}

		public bool AdmissionFeeVisible {
			get { return !String.IsNullOrWhiteSpace(AdmissionFee); }
		}

		public string Area {
			get {
				// Formatted with "F0", so area shows no decimals in whichever of acres or hectares
				// UserUnits selects.
				return TrailSystem == null ? string.Empty : !TrailSystem.AreaAcres.HasValue ? string.Empty :
					configuration == null ? string.Empty : UserUnitsConverter.NumberAndUnits(
						TrailSystem.AreaAcres, UserUnits.AcresHectares, "F0");
			}
		}

		public bool AreaVisible {
			get { return !String.IsNullOrWhiteSpace(Area); }
		}

		public ExternalContact Contact {
			// Returns the first contact or null. TrailSystem must not be null here.
			get { return TrailSystem.Contacts.FirstOrDefault(); }
		}

		public bool ContactViewVisible {
			get {
				if (Contact == null)
					return false;

				bool contactHasAddressAndCity = false;

				// An address counts only if it has a non-blank city; an address with no city adds
				// nothing to visibility.
				if (Contact.Address != null)
					contactHasAddressAndCity = !String.IsNullOrWhiteSpace(Contact.Address.City);

				bool contactHasEmail = !String.IsNullOrWhiteSpace(Contact.EmailAddress);
				bool contactHasPhone = !String.IsNullOrWhiteSpace(Contact.Phone);
				bool contactHasWebsite = !String.IsNullOrWhiteSpace(Contact.Website);

				if (contactHasAddressAndCity || contactHasEmail || contactHasPhone || contactHasWebsite)
					return true;

				return false;
			}
		}

		DateTime currentDate;
		public DateTime CurrentDate {
			get { return currentDate; }
			set {
				// TrailSystemIsOpen depends on the date, so it is notified along with CurrentDate.
				if (DateTime.Equals (currentDate, value))
					return;

				currentDate = value;
				RaisePropertyChanged ("TrailSystemIsOpen");
				RaisePropertyChanged ("CurrentDate");
			}
		}

		public string Description {
			get {
				if (TrailSystem == null)
					return string.Empty;

				if (String.IsNullOrEmpty (TrailSystem.Description))
					return string.Empty;

				// The match runs on the lowercased text and as a substring, so "<P>Blank</P>"
				// embedded anywhere in the description still hides the whole description.
				var blankDescription = "<p>blank</p";
				var decimalDescription = "<p>.</p>";
				var lowerDescription = TrailSystem.Description.ToLower ();
				if (lowerDescription.Contains (blankDescription) || lowerDescription.Contains (decimalDescription))
					return string.Empty;

				return TrailSystem.Description;
			}
		}

		public bool DescriptionVisible {
			get { return !String.IsNullOrWhiteSpace(Description); }
		}

		public string EventDate {
			get {
				return GetEventDateText ();
			}
		}

		public bool EventDateVisible {
			get { return !String.IsNullOrWhiteSpace(EventDate); }
		}

		public string Length {
			get {
				// TotalMiles goes through Distance.InStatuteMiles before formatting, with one
				// decimal in miles or kilometres.
				return TrailSystem == null ? string.Empty : !TrailSystem.TotalMiles.HasValue ? string.Empty :
					configuration == null ? string.Empty : UserUnitsConverter.NumberAndUnits(
						Distance.InStatuteMiles (TrailSystem.TotalMiles.Value), UserUnits.MiKm, "F1");
			}
		}

		public bool LengthVisible {
			get { return !String.IsNullOrWhiteSpace (Length); }
		}

		public ImageSource LogoImageSource
		{
			// A new ImageSource is built from the Logo URI on every read.
			get { return TrailSystem == null ? null : TrailSystem.Logo == null ? null : ImageSource.FromUri(TrailSystem.Logo); }
		}

		public bool LogoImageIsVisible {
			get { return LogoImageSource != null; }
		}

		public string Season {
			get {
				return GetSeasonText ();
			}
		}

		TrailSystem trailSystem;
		public TrailSystem TrailSystem {
			get { return trailSystem; }
			set {
				// Uses a reference comparison, so changing fields on the current instance raises
				// no notices. Only assigning a different object refreshes the bindings.
				if (trailSystem == value)
					return;

				trailSystem = value;
				// Every property derived from TrailSystem is listed here. A new derived property
				// needs its own notice added, or its binding will keep showing the old value.
				RaisePropertyChanged ("Address");
				RaisePropertyChanged ("AddressVisible");
				RaisePropertyChanged ("AdmissionFee");
				RaisePropertyChanged ("AdmissionFeeVisible");
				RaisePropertyChanged ("Area");
				RaisePropertyChanged ("AreaVisible");
				RaisePropertyChanged ("Contact");
				RaisePropertyChanged ("ContactViewVisible");
				RaisePropertyChanged ("Description");
				RaisePropertyChanged ("DescriptionVisible");
				RaisePropertyChanged ("EventDate");
				RaisePropertyChanged ("EventDateVisible");
				RaisePropertyChanged ("Length");
				RaisePropertyChanged ("LengthVisible");
				RaisePropertyChanged ("LogoImageSource");
				RaisePropertyChanged ("LogoImageIsVisible");
				RaisePropertyChanged ("Season");
				RaisePropertyChanged ("TrailSystemIsOpen");
				RaisePropertyChanged ("TrailSystemType");
				RaisePropertyChanged ("AddressDescription");
				RaisePropertyChanged ("VehicleClassTextVisible");
				RaisePropertyChanged ();
			}
		}

		public bool TrailSystemIsOpen {
			get {
				return GetTrailSystemIsOpen ();
			}
		}

		public string TrailSystemType {
			get {
				// A null trail system or an unset type (All) falls back to "Trail System", which also
				// prefixes AddressDescription.
				return TrailSystem == null ? "Trail System" : TrailSystem.TypeIndicator == TrailSystem.TrailSystemType.All ? "Trail System" :
					TrailSystem.TypeIndicator.GetDisplayValue ();
			}
		}
		public bool VehicleClassTextVisible {
			get {
				// Visible only when VehicleClasses is non-null and holds at least one item.
				return TrailSystem == null ? false : TrailSystem.VehicleClasses == null ? false : TrailSystem.VehicleClasses.Count () > 0;
			}
		}

		#endregion

		#region Commands

		public CommandEx ShowCallToActionWebsite {
			get {
				// A new command is built on each read. Its parameter must be a
				// TrailSystem.TrailSystemCallToAction, because the lambda casts it directly to
				// reach its Url.
				return new CommandEx (callToAction => NavigateToExternalUri (((TrailSystem.TrailSystemCallToAction)callToAction).Url), "ShowCallToActionWebsite");
			}
		}

		#endregion

		#region Methods

		/// <summary>
		/// The navigation parameter's ToString() is the repository key. A null parameter keeps the
		/// current TrailSystem, which is the empty instance set in the constructor if nothing was
		/// loaded earlier.
		/// </summary>
		public override async Task OnNavigatedTo (object parameter)
		{
			if (parameter != null) {
				TrailSystem = await trailSystemRepository.Get (parameter.ToString ());
			}

			// The configuration loads after TrailSystem, so the Area and Length notices raised by
			// the setter saw a null configuration; they are raised again here now that it is
			// present.
			configuration = await configRepository.Get ();
			RaisePropertyChanged ("Area");
			RaisePropertyChanged ("AreaVisible");
			RaisePropertyChanged ("Length");
			RaisePropertyChanged ("LengthVisible");

			// Make slim line...
			SnowDepth = string.Empty;
			// Clearing these first stops weather from a previously shown trail system from
			// remaining visible while the request runs or if it fails.
			SunRiseTime = string.Empty;
			SunSetTime = string.Empty;
			CurrentTemperature = string.Empty;
			CurrentConditions = string.Empty;

			// Get weather.
			try {
				// The result is a three-item tuple: observations, rainfall periods and snow depth.
				// Any exception, including one from a null GeoCoordinate, ends in one of the catch
				// clauses below.
				var weatherResult = await this.weatherServiceClient.Get(TrailSystem.GeoCoordinate.Latitude, TrailSystem.GeoCoordinate.Longitude);

				var observations = weatherResult.Item1;
				var rainFalls = weatherResult.Item2;
				var snowDepth = weatherResult.Item3;

				// Only the first observation response is used, and an empty Responses list throws
				// into the general catch. The value is converted with InFahrenheit and formatted
				// with no decimals, and the space is removed so the number and unit read as one
				// token; a missing temperature shows "Unknown".
				var currentTemperature = observations.Responses[0].Observation.Temperature.HasValue ? UserUnitsConverter.NumberAndUnits(
					Models.Units.Temperature.InFahrenheit(observations.Responses[0].Observation.Temperature.Value), UserUnits.oo, "F0").Replace(" ", string.Empty) : "Unknown";
				CurrentTemperature = currentTemperature;
				CurrentConditions = observations.Responses[0].Observation.Weather;

				var sunRiseTime = observations.Responses[0].Observation.Sunrise;
				var sunSetTime = observations.Responses[0].Observation.Sunset;

				// Parsed with the current culture. A failure here throws into the general catch
				// after temperature and conditions have already been set, so those values stay on
				// screen.
				var sunRiseTimeValue = DateTime.Parse(sunRiseTime);
				var sunSetTimeValue = DateTime.Parse(sunSetTime);

				// "h:mm" is a 12-hour clock without a leading zero and "tt" is the AM/PM
				// designator. For example, 18:05 gives "6:05" and "pm" in a culture whose PM
				// designator is "PM".
				SunRiseTime = sunRiseTimeValue.ToString("h:mm").ToLower();
				SunRiseTimeUnits = sunRiseTimeValue.ToString("tt").ToLower();

				SunSetTime = sunSetTimeValue.ToString("h:mm").ToLower();
				SunSetTimeUnits = sunSetTimeValue.ToString("tt").ToLower();

				double rainFall = 0;

				// RainFall stays "N/A" with empty units unless every period supplies PrecipMM.
				RainFall = "N/A";
				RainFallUnits = string.Empty;

				// A null or empty Response, or null Periods, leaves "N/A". An empty Periods list
				// keeps the result valid with a sum of zero.
				if (rainFalls.Response != null && rainFalls.Response.Count > 0)
					if (rainFalls.Response[0].Periods != null)
					{
						bool rainFallResultValid = true;
						foreach (var observation in rainFalls.Response[0].Periods)
						{
							// A single period without a value discards the whole total, including
							// any sum already added.
							if (observation.Observation == null || !observation.Observation.PrecipMM.HasValue)
							{
								rainFallResultValid = false;
								break;
							}
							rainFall += observation.Observation.PrecipMM.Value;
						}

						if (rainFallResultValid)
						{
							// The summed millimetres are multiplied by .1 to get centimetres. For
							// example, periods of 2.0, 3.5 and 0 mm sum to 5.5 mm, which becomes
							// 0.55 cm before the InCm conversion and one-decimal formatting.
							RainFall = UserUnitsConverter.Number(Distance.InCentimeters(rainFall*.1), UserUnits.InCm, "F1").Replace(" ", string.Empty);
							RainFallUnits = UserUnitsConverter.Units(UserUnits.InCm);

							this.Log().Info("24-hour Rainfall: " + RainFall + RainFallUnits);
						}
					}

				double snowDepthValue;

				SnowDepth = "N/A";
				// Only the first period's string is parsed, using the current culture. A failed
				// parse leaves "N/A", and SnowDepthUnits keeps whatever value it had. A null
				// Response or an empty Periods list throws into the general catch.
				if (Double.TryParse(snowDepth.Response.Periods[0].SnowDepthInCm, out snowDepthValue))
				{
					SnowDepth = UserUnitsConverter.Number(Distance.InCentimeters(snowDepthValue), UserUnits.InCm, "F1").Replace(" ", string.Empty);
					SnowDepthUnits = UserUnitsConverter.Units(UserUnits.InCm);
				}
			}
			catch (OperationCanceledException operationCanceledException)
			{
				// Timeouts are handled before the general clause, so they only log a warning and
				// show no dialog.
				this.Log().WarnException("Timeout - Unable to obtain weather for " + TrailSystem.GeoCoordinate, operationCanceledException);
			}
			catch (Exception exceptionOnGettingWeather)
			{
				this.Log().ErrorException("Unable to get weather for " + TrailSystem.GeoCoordinate, exceptionOnGettingWeather);

				// The alert is not awaited, so OnNavigatedTo completes without waiting for the
				// user to dismiss it.
				this.DialogService.Alert("Weather info is currently unavailable. Please try again later.", "Sorry", null);
			}
		}

		async Task ShowErrorMessage (string message)
		{
			// The warning is logged only after the awaited alert completes.
			await DialogService.AlertAsync (message, "Error", null);
			this.Log ().Warn (message);
		}

		string GetEventDateText ()
		{
			var text = string.Empty;

			if (TrailSystem == null || !TrailSystem.EventDate.HasValue)
				return text;

			var begin = TrailSystem.EventDate.Value;

			// Only the date part is tested, so a year-1 January 1 placeholder at any time of day
			// yields empty text.
			if (IsDefaultDate (begin.Date))
				return text;

			text = begin.Date.ToString (defaultDateFormat);

			return text;
		}

		string GetSeasonText ()
		{
			// If either bound is missing the text is "Season: N/A". Placeholder dates are not
			// filtered here, so they would display as "Jan 1".
			var text = "Season: N/A";

			if (TrailSystem == null || TrailSystem.Season == null)
				return text;

			if (!TrailSystem.Season.Begin.HasValue || !TrailSystem.Season.End.HasValue)
				return text;

			var begin = TrailSystem.Season.Begin.Value;
			var end = TrailSystem.Season.End.Value;

			// For example, November 15 to March 31 gives "Season: Nov 15-Mar 31".
			text = "Season: " + begin.Date.ToString ("MMM d") + "-" + end.Date.ToString ("MMM d");

			return text;
		}

		/// <summary>
		/// Null trail system or a Closed override means closed. A missing season or a missing bound
		/// means open. A bound on the year-1 placeholder means closed. Only month and day of
		/// CurrentDate are compared.
		/// </summary>
		bool GetTrailSystemIsOpen ()
		{
			if (TrailSystem == null)
				return false;

			if (TrailSystem.AccessibilityOverride == TrailSystem.TrailSystemAccessibility.Closed)
				return false;

			if (TrailSystem.Season == null)
				return true;

			if (!TrailSystem.Season.Begin.HasValue)
				return true;

			if (!TrailSystem.Season.End.HasValue)
				return true;

			var begin = TrailSystem.Season.Begin.Value;
			var end = TrailSystem.Season.End.Value;

			// Either bound on the placeholder date marks the trail system closed, unlike a missing
			// bound, which marks it open.
			if (IsDefaultDate (begin.Date) || IsDefaultDate (end.Date))
				return false;

			// dayCheck defaults to true, so a date strictly between the boundary months passes on
			// its month alone.
			var monthCheck = false;
			var dayCheck = true;
			// Reads the CurrentDate property once; this local has the same name as the backing
			// field and hides it.
			var currentDate = CurrentDate;

			// For example, with a season of Oct 15 to Dec 10, Nov 3 is open. Oct 14 is in the
			// begin month, but 15 <= 14 fails, so it is closed.
			if (begin.Month < end.Month) {
				// simple check
				// in range for the current year (e.g. Oct - Dec)
				monthCheck =
					begin.Month <= currentDate.Month
					&& end.Month >= currentDate.Month;
				
				if (currentDate.Month == begin.Month) {
					// check if we're in the same month of the beginning date...
					// then make sure we're on after or that beginning date.
					dayCheck =
					    begin.Day <= currentDate.Day;
				} else if (currentDate.Month == end.Month) {
					// if we're in the ending month then make sure we're on or before that ending date.
					dayCheck =
						end.Day >= currentDate.Day;
				}
			} else if (begin.Month > end.Month) {
				// complicated check...
				// time crosses years (e.g. Nov - Mar)
				// but month jan might be in range or month dec might be in range
				monthCheck =
				    begin.Month <= currentDate.Month
				|| end.Month >= currentDate.Month;

				// For example, with a season of Nov 15 to Mar 31, Jan 20 passes because 3 >= 1.
				// Apr 2 fails both month tests (11 <= 4 and 3 >= 4) and is closed.
				if (currentDate.Month == begin.Month) {
					// check if we're in the same month of the beginning date...
					// then make sure we're on after or that beginning date.
					dayCheck =
					    begin.Day <= currentDate.Day;
				} else if (currentDate.Month == end.Month) {
					// if we're in the ending month then make sure we're on or before that ending date.
					dayCheck =
						end.Day >= currentDate.Day;
				}
			} else if (begin.Day < end.Day) {
				// check if we're in the same month that the range takes place...
				// (e.g. July 10 - July 20) where current date should be it July 10-20
				monthCheck =
					currentDate.Month == begin.Month;

				// check the day we're on but on or after the beginning date and on or before the ending date
				dayCheck =
					currentDate.Day >= begin.Day &&
					currentDate.Day <= end.Day;
			} else {
				// there is no effecitve range (open any time of the year)
				// just check the day range
				monthCheck = true;

				// check the day we're on but on or after the beginning date and on or before the ending date
				dayCheck =
					currentDate.Day >= begin.Day ||
					currentDate.Day <= end.Day;
			}

			// In the final same-month branch, the months are never compared. For a season of Jul
			// 20 to Jul 10, Jul 25 and Aug 5 are open while Aug 15 is closed. When begin and end
			// fall on the same day, every date is open.
			return monthCheck && dayCheck;
		}

		bool IsDefaultDate(DateTime date) {
			// Invariant culture keeps the English month name, so the comparison with
			// defaultDateValue does not depend on the device culture. Only a date in year 1 on
			// January 1 matches.
			return date.ToString (defaultDateFormat, CultureInfo.InvariantCulture) == defaultDateValue;
		}

		#endregion
	}
}
