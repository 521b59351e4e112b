using System;
using System.Collections.Specialized;
using System.Globalization;
using DalleVik.Portable.I18n;

namespace DalleVik.Portable.Services
{
    public abstract class LocalizationServiceBase : ILocalizationService
    {
        private NameValueCollection translationTable;

        public abstract CultureInfo GetCurrentCultureInfo();

        public abstract void SetLocale(CultureInfo ci);

        public abstract string GetSupportedAppLanguage(string appLanguage, string appLanguageWithRegion);

        /// <summary>
        /// Returns the culture code we support that is closest to those of the users.
        /// </summary>
        public string SupportedFormatCultureCode
        {
            // Lookup goes full culture name first, then the part before the first '-', then
            // "en-US". For example, "fr-BE" falls back to "fr" and gives "fr-FR", and "de-AT"
            // gives "de". Any exception also yields "en-US".
            get
            {
                try
                {
                    // Built on first read and reused afterwards.
                    if (this.translationTable == null) {
                        this.translationTable = CreateTranslationTable ();
                    }
                    var value = AppConfig.DeviceCultureInfo.Name;
                    // The NameValueCollection indexer returns null for a missing key and ignores
                    // case by default.
                    var cultureName = this.translationTable [value];
                    if (cultureName != null) {
                        return cultureName;
                    }
                    var tokens = value.Split ('-');
                    cultureName = this.translationTable [tokens [0]];
                    return cultureName ?? "en-US";
                }
                catch
                {
                    return "en-US";
                }
            }
        }

        private NameValueCollection CreateTranslationTable ()
        {
            // Many cultures map onto the few culture codes the app formats for. A new language
            // needs a base-language entry so its regional variants still resolve.
            return new NameValueCollection
            {
				// Map many cultures to a few generalized cultures to which we map format conventions.
				// The specialized entries are listed to be obvious and to enable a quicker and complete
				// code mapping for each culture
                { "en"   , "en-US" },
                { "es"   , "es-ES" },
                { "fr"   , "fr-FR" },
                { "pt"   , "pt-PT" },

                { "en-US", "en-US" },
                { "fr-CA", "fr-CA" },
                { "fr-FR", "fr-FR" },
                { "de"   , "de"    },
                { "pt-PT", "pt-PT" },
                { "pt-BR", "pt-BR" },
                { "es-ES", "es-ES" },
                { "es-MX", "es-MX" },
                { "es-US", "es-US" },
                { "sv"   , "sv"    },
                { "ru"   , "ru"    },
                { "fi"   , "fi"    },
                { "cs"   , "cs"    },
                { "da"   , "da"    },
                { "nl"   , "nl"    },
                { "el"   , "el"    },
                { "it"   , "it"    },
                { "nb"   , "nb"    },
                { "pl"   , "pl"    },
            };

        }
    }
}
