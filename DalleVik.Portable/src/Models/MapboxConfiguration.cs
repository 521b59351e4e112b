/*
 * Picks the Mapbox base style ID, satellite style ID and access token for one pair of app
 * environment and SKU, and does so once, in the constructor. SetupConfiguration switches on
 * AppEnvironment (Dev, Stage or Prod) and then on AppSku (SNO, ORV, IND or SLG). Each listed pair
 * assigns all three values together. The setters are private, so the values cannot change after
 * construction. A pair that appears in neither switch assigns nothing, and all three properties
 * then stay null.
 */
using System;

namespace DalleVik.Portable.Models
{
    /// <summary>
    /// Environment specific values for Mapbox services.
    /// </summary>
    public class MapboxConfiguration
    {
        /// <summary>
        /// The constructor only delegates to SetupConfiguration, so the chosen values depend solely
        /// on these two arguments.
        /// </summary>
        public MapboxConfiguration(AppSku appSku, AppEnvironment appEnvironment)
        {
            SetupConfiguration(appSku, appEnvironment);
        }
        /// <summary>
        /// ID of the Base style.
        /// </summary>
        public string MapboxBaseStyleId { get; private set; }
        /// <summary>
        /// Private access token #s1 in the documentation.
        /// <para>https://docs.mapbox.com/help/how-mapbox-works/access-tokens</para>
        /// </summary>
        public string MapboxAccessToken { get; private set; }
        /// <summary>
        /// ID of the Base Satellite style.
        /// </summary>
        public string MapboxSatelliteStyleId { get; private set; }

        /// <summary>
        /// The outer switch selects the environment and the inner switch selects the SKU. Every
        /// case sets all three properties in one place, so a single instance never mixes values
        /// taken from different cases.
        /// </summary>
        private void SetupConfiguration(AppSku appSku, AppEnvironment appEnvironment)
        {
            switch (appEnvironment)
            {
                case AppEnvironment.Dev:
                    switch (appSku)
                    {
                        // Within each environment, SNO and ORV get different style IDs but assign
                        // the same access token value. IND and SLG each get a token of their own.
                        case AppSku.SNO:
                            MapboxBaseStyleId = "cktde7z05196w17mv16zbiska";
                            MapboxSatelliteStyleId = "cktdeus8v11be18nyzai4jui5";
                            MapboxAccessToken = "<mapbox-access-token-dev-sno-orv>";
                            break;
                        case AppSku.ORV:
                            MapboxBaseStyleId = "cktanv1o21fia17prt2xfxzbj";
                            MapboxSatelliteStyleId = "cktddst4d18u117qh66gbcus1";
                            MapboxAccessToken = "<mapbox-access-token-dev-sno-orv>";
                            break;
                        case AppSku.IND:
                            MapboxBaseStyleId = "cktdqc6ie1aia17qpeek7elz0";
                            MapboxSatelliteStyleId = "cktdrabhv1dbb18ny10gwungf";
                            MapboxAccessToken = "<mapbox-access-token-dev-ind>";
                            break;
                        case AppSku.SLG:
                            MapboxBaseStyleId = "cktdggir91bd917ppm00jngn3";
                            MapboxSatelliteStyleId = "cktdhhz0x1ce017o7copm7y3m";
                            MapboxAccessToken = "<mapbox-access-token-dev-slg>";
                            break;
                    }
                    // This break ends the Dev case of the outer switch. C# does not allow falling
                    // through into the Stage case.
                    break;
                 
                // Stage follows the same SKU layout as Dev, with its own style IDs and tokens.
                case AppEnvironment.Stage:
                    switch (appSku)
                    {
                        case AppSku.SNO:
                            MapboxBaseStyleId = "cktdsvnd81nlg17miu4seedou";
                            MapboxSatelliteStyleId = "cktdsxzer1ncx17mpumepg5r0";
                            MapboxAccessToken = "<mapbox-access-token-stage-sno-orv>";
                            break;
                        case AppSku.ORV:
                            MapboxBaseStyleId = "cktdsny091n8r18mi78utflsg";
                            MapboxSatelliteStyleId = "cktdst0p71ngk17mi6wj892iw";
                            MapboxAccessToken = "<mapbox-access-token-stage-sno-orv>";
                            break;
                        case AppSku.IND:
                            MapboxBaseStyleId = "cktdsk6vr1n5917qhvv91ma76";
                            MapboxSatelliteStyleId = "cktdsm2tx1cqt17qpmd7f6naa";
                            MapboxAccessToken = "<mapbox-access-token-stage-ind>";
                            break;
                        case AppSku.SLG:
                            MapboxBaseStyleId = "cktdrvgmr1mhd17qhn3gb0lai";
                            MapboxSatelliteStyleId = "cktdsc6o11mqw17mpqn1czkya";
                            MapboxAccessToken = "<mapbox-access-token-stage-slg>";
                            break;
                    }
                    break;
                // Prod repeats the same four SKU cases. An environment value outside Dev, Stage
                // and Prod matches no case.
                case AppEnvironment.Prod:
                    switch (appSku)
                    {
                        case AppSku.SNO:
                            MapboxBaseStyleId = "ckv2k7dmf3h4i15qfpc9epily";
                            MapboxSatelliteStyleId = "ckv2kdkod0opg14roi1p99e7w";
                            MapboxAccessToken = "<mapbox-access-token-prod-sno-orv>";
                            break;
                        case AppSku.ORV:
                            MapboxBaseStyleId = "ckv2kg9rn3tpa14s1ebbr6ijq";
                            MapboxSatelliteStyleId = "ckv2kok640ozw15lwxabixmrf";
                            MapboxAccessToken = "<mapbox-access-token-prod-sno-orv>";
                            break;
                        case AppSku.IND:
                            MapboxBaseStyleId = "ckv2kwmna2b0f14pim9u9l2hv";
                            MapboxSatelliteStyleId = "ckv2kv6kb0op914mffh92rvrb";
                            MapboxAccessToken = "<mapbox-access-token-prod-ind>";
                            break;
                        case AppSku.SLG:
                            MapboxBaseStyleId = "ckv2kyw1t3u7o14p7igflm1fx";
                            MapboxSatelliteStyleId = "ckv2l7ju02sth14p1uyde78sv";
                            MapboxAccessToken = "<mapbox-access-token-prod-slg>";
                            break;
                    }
                    break;
            }
        }
    }
}
