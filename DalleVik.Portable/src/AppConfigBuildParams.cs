/*
 * Compile-time constants for this build: the SKU and environment it targets, its version parts and
 * build identifiers, and the URL schemes, Android package name and authentication host it uses.
 * Because they are const, any code that reads them gets the values copied in when it compiles.
 */
using System;
using DalleVik.RemoteOperations;

namespace DalleVik.Portable
{
    public static class AppConfigBuildParams
    {
        public const AppSku Sku = AppSku.IND;
        public const AppEnvironment Environment = AppEnvironment.Prod;

        public const int MajorVersion = 9;
        public const int MinorVersion = 3;
        public const int PatchVersion = 3;
        public const int BuildTimestamp = 1736526827;
        public const string BuildNumber = "30661";
        public const string GitCommit = "2d0b33046ca5e6ccd87a073d25720ca202862c3d";

        public const string BranchIoUriScheme = "indrc";
        /// <summary>
        /// This holds the same text as BundleUrlSchemeIND, which matches Sku being IND.
        /// </summary>
        public const string BundleUrlScheme = "ridecommand-ind";
        public const string BundleUrlSchemeORV = "ridecommand-orv";
        public const string BundleUrlSchemeIND = "ridecommand-ind";
        public const string BundleUrlSchemeSLG = "ridecommand-slg";

        public const string AndroidPackageName = "net.valretro.mobile.fensazo";
        public const string Auth0DataHost = "auth.rideapp.example";
    }
}
