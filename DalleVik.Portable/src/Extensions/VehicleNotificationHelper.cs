/*
 * Supplies presentation values for a vehicle notification: text colour, background colour,
 * description text and icon file name. A completed service overrides the type, giving green text
 * on white with a checkmark icon. Otherwise Safety notifications are shown in red on the red
 * diagnostic background, and all other types in black on white. Descriptions and icons come from
 * two static dictionaries that are filled when the class is initialised.
 */
using System.Collections.Generic;
using DalleVik.Portable.Models;
using Xamarin.Forms;

namespace DalleVik.Portable.Extensions
{
    public static class VehicleNotificationHelper
    {
        /// <summary>
        /// The texts are read from StringResources once, when this static field is initialised, not
        /// on each call.
        /// </summary>
        private static Dictionary<VehicleNotificationType, string> descriptionsDictionary =
            new Dictionary<VehicleNotificationType, string>
            {
                { VehicleNotificationType.Advisory, StringResources.VehicleNotificationDescriptionAdvisory },
                { VehicleNotificationType.Emissions, StringResources.VehicleNotificationDescriptionEmissions },
                { VehicleNotificationType.ProductCompliance, StringResources.VehicleNotificationDescriptionProductCompliance },
                { VehicleNotificationType.Regular, StringResources.VehicleNotificationDescriptionRegular },
                { VehicleNotificationType.Safety, StringResources.VehicleNotificationDescriptionSafety }
            };

        /// <summary>
        /// Emissions, ProductCompliance and Regular share the phone icon; Advisory also serves as
        /// the fallback in GetIconName.
        /// </summary>
        private static Dictionary<VehicleNotificationType, string> iconsDictionary =
            new Dictionary<VehicleNotificationType, string>
            {
                {VehicleNotificationType.Advisory, "IconInformation.png"},
                {VehicleNotificationType.Emissions, "IconPhone.png"},
                {VehicleNotificationType.ProductCompliance, "IconPhone.png"},
                {VehicleNotificationType.Regular, "IconPhone.png"},
                {VehicleNotificationType.Safety, "IconHazard.png"}
            };

        public static Color GetColor(bool isServiceCompleted, VehicleNotificationType type)
        {
            if(isServiceCompleted)
            {
                return ColorPalette.VehicleNotificationGreen;
            }

            if (type == VehicleNotificationType.Safety)
            {
                return ColorPalette.VehicleNotificationRed;
            }

            return ColorPalette.Black;
        }

        public static Color GetBackgroundColor(bool isServiceCompleted, VehicleNotificationType type)
        {
            if(isServiceCompleted)
            {
                return ColorPalette.White;
            }

            if (type == VehicleNotificationType.Safety)
            {
                return ColorPalette.RedDiagnosticCodeBackground;
            }

            return ColorPalette.White;
        }

        public static string GetDescription(VehicleNotificationType type)
        {
            if(descriptionsDictionary.ContainsKey(type))
            {
                return descriptionsDictionary[type];
            }

            // A type with no dictionary entry gives an empty description.
            return string.Empty;
        }

        public static string GetIconName(bool isServiceCompleted, VehicleNotificationType type)
        {
            if (isServiceCompleted)
            {
                return "IconCheckmark.png";
            }

            if (iconsDictionary.ContainsKey(type))
            {
                return iconsDictionary[type];
            }

            // A type with no entry falls back to the Advisory icon, so this method never returns
            // null.
            return iconsDictionary[VehicleNotificationType.Advisory];
        }
    }
}
