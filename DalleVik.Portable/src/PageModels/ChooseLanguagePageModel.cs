/*
 * Presents a fixed list of languages and applies the user's choice across the app. The constructor
 * fills Languages once from GetSupportedLanguages, whose entries pair a localized display name
 * with a CultureInfo. SetAppLanguage takes the selected list item and switches the resource
 * culture, the localization service and AppConfig's device culture. It then queues the choice to
 * be saved in configuration, and on Android it shows the map and replaces the main page. Any
 * exception along the way is logged as a warning and swallowed, so a failed change leaves the
 * culture settings reached before the failure in place.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using DalleVik.Portable.Controllers;
using DalleVik.Portable.Extensions;
using DalleVik.Portable.I18n;
using DalleVik.Portable.Models;
using DalleVik.Portable.Services;
using DalleVik.Portable.Services.Device;
using Splat;

namespace DalleVik.Portable.PageModels
{
    public class ChooseLanguagePageModel : PageModelBase
    {
        private readonly ILocalizationService localizationService;
        private readonly IConfigurationService configService;
        private readonly IDeviceOSVersionService deviceOSVersionService;
        private readonly INavigationService navigationService;
        private readonly IThreadInvocationHelper threadInvocationHelper;
        private readonly IMainMapController mainMapController;
        /// <summary>
        /// Each item is a pair of display name and culture: Item1 is what the list shows and sorts
        /// by, and Item2 is what gets applied on selection.
        /// </summary>
        private ObservableCollection<Tuple<string, CultureInfo>> languages;

        public ChooseLanguagePageModel(ILocalizationService localizationService,
                                       IConfigurationService configService,
                                       IDeviceOSVersionService deviceOSVersionService,
                                       INavigationService navigationService,
                                       IThreadInvocationHelper threadInvocationHelper,
                                       IMainMapController mainMapController)
        {
            this.localizationService = localizationService;
            this.configService = configService;
            this.deviceOSVersionService = deviceOSVersionService;
            this.navigationService = navigationService;
            this.threadInvocationHelper = threadInvocationHelper;
            this.mainMapController = mainMapController;
            Languages = GetSupportedLanguages();
        }

        public ObservableCollection<Tuple<string, CultureInfo>> Languages
        {
            get { return languages; }
            private set { Set(() => Languages, ref languages, value); }
        }

        public async Task SetAppLanguage(object selectedItem)
        {
            CultureInfo selectedCultureInfo = null;
            try
            {
                // Cast to Language Tuple
                var language = selectedItem as Tuple<string, CultureInfo>;

                // update language
                selectedCultureInfo = language.Item2;
                // If selectedItem is not a language tuple, the as-cast above yields null and
                // reading Item2 throws. The catch below then logs it before anything has been
                // changed.
                StringResources.Culture = selectedCultureInfo;
                localizationService.SetLocale(selectedCultureInfo);

                // update device culture info
                AppConfig.DeviceCultureInfo = selectedCultureInfo;

                // update configurations
                threadInvocationHelper.BeginInvoke(
                    () =>
                    {
                        // The configuration write is posted through the thread helper rather than
                        // awaited, so it may complete after this method has returned. The lambda
                        // captures the chosen culture.
                        configService.ApplyChanges(c => c.SecondaryAppLanguage = selectedCultureInfo);
                    });

                if (Xamarin.Forms.Device.RuntimePlatform == Xamarin.Forms.Device.Android)
                {
                    // raise language change flag to restart app on android. Next launch of the app on Android OS will loaded based on 'Language Setting'
                    deviceOSVersionService.LanguageChangedInCurrentInstance = true;
                    // The map is shown first. The page swap below is queued only after ShowMap's
                    // await completes, so it runs after the map call has finished.
                    await mainMapController.ShowMap();

                    threadInvocationHelper.BeginInvoke(() =>
                    {
                        App.Current.MainPage = PageModelBase.ResolveToPage<MainDrawerPageModel>(); // start the app again from its main page in the running session.
                    });
                }

                // Analytics always receives the culture's English name, whatever the UI language;
                // for example, fr-CA gives "French (Canada)".
                TagEventInLocalytics(selectedCultureInfo.EnglishName);
            }
            catch (Exception e)
            {
                this.Log().Warn(e, "Unable to set app language.");
            }
        }

        /// <summary>
        /// Builds a new collection on every call: English first, then 18 others, for 19 entries in
        /// all.
        /// </summary>
        public ObservableCollection<Tuple<string, CultureInfo>> GetSupportedLanguages()
        {
            // English is kept out of the sort so that it can be pinned to the top whatever the
            // display names are.
            var defaultOption = new Tuple<string, CultureInfo>(StringResources.LanguageEnglish, new CultureInfo("en"));

            var nonDefaultOptions = new List<Tuple<string, CultureInfo>>
            {
                new Tuple<string, CultureInfo>(StringResources.LanguageCanadianFrench, new CultureInfo("fr-CA")),
                new Tuple<string, CultureInfo>(StringResources.LanguageEuropeanFrench, new CultureInfo("fr-FR")),
                new Tuple<string, CultureInfo>(StringResources.LanguageGerman, new CultureInfo("de")),
                new Tuple<string, CultureInfo>(StringResources.LanguagePortuguese, new CultureInfo("pt-PT")),
                new Tuple<string, CultureInfo>(StringResources.LanguageBrazilianPortuguese, new CultureInfo("pt-BR")),
                new Tuple<string, CultureInfo>(StringResources.LanguageEuropeanSpanish, new CultureInfo("es-ES")),
                new Tuple<string, CultureInfo>(StringResources.LanguageMexicanSpanish, new CultureInfo("es-MX")),
                new Tuple<string, CultureInfo>(StringResources.LanguageUnitedStatesSpanish, new CultureInfo("es-US")),
                new Tuple<string, CultureInfo>(StringResources.LanguageSwedish, new CultureInfo("sv")),
                new Tuple<string, CultureInfo>(StringResources.LanguageRussian, new CultureInfo("ru")),
                new Tuple<string, CultureInfo>(StringResources.LanguageFinnish, new CultureInfo("fi")),
                new Tuple<string, CultureInfo>(StringResources.LanguageCzech, new CultureInfo("cs")),
                new Tuple<string, CultureInfo>(StringResources.LanguageDanish, new CultureInfo("da")),
                new Tuple<string, CultureInfo>(StringResources.LanguageDutch, new CultureInfo("nl")),
                new Tuple<string, CultureInfo>(StringResources.LanguageGreek, new CultureInfo("el")),
                new Tuple<string, CultureInfo>(StringResources.LanguageItalian, new CultureInfo("it")),
                new Tuple<string, CultureInfo>(StringResources.LanguageNorwegian, new CultureInfo("nb")),
                new Tuple<string, CultureInfo>(StringResources.LanguagePolish, new CultureInfo("pl")),
            };

            // Sorts by the localized display strings, so the order depends on the resource culture
            // active when the list is built.
            var supportedLanguages = new ObservableCollection<Tuple<string, CultureInfo>>(nonDefaultOptions.OrderBy(l => l.Item1));
            supportedLanguages.Insert(0, defaultOption); //Add default option to the top of the list

            return supportedLanguages;
        }

        private void TagEventInLocalytics(string englishLanguageName)
        {
            // A single tag keyed "Language" carries the English name passed in from
            // SetAppLanguage.
            var tags = new Dictionary<string, string>()
            {
                {"Language", englishLanguageName}
            };
            App.Localytics.TagEvent(AnalyticsEventTags.SettingsPage.ChangeLanguage, tags);
        }
    }
}
