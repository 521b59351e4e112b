/*
 * Holds one diagnostic trouble code reported for a vehicle, keyed by Vin. It derives a display
 * color from whether the code has been read. ToModel copies the stored fields into a
 * VehicleDiagnosticTroubleCodes model.
 */
using System;
using DalleVik.Portable.Models;

namespace DalleVik.Portable
{
    public class VehicleDiagnosticTroubleCodesDTO
    {
        public Guid? Id { get; set; }

        public string Vin { get; set; }

        public string Code { get; set; }

        public string Name { get; set; }

        public string Description { get; set; }

        public string Language { get; set; }

        public string SourceAddress { get; set; }

        public string Fmi { get; set; }

        public string Spn { get; set; }

        public DateTime? DismissedDate { get; set; }

        public DateTime? ReadDate { get; set; }

        public DateTime CreationDate { get; set; }

        public Xamarin.Forms.Color Color
        {
            get
            {
                // Any ReadDate value marks the code as read and gives black. A null ReadDate gives
                // the notification red, so unread codes stand out.
                if (ReadDate.HasValue)
                    return ColorPalette.Black;
                return ColorPalette.VehicleNotificationRed;
            }
        }

        public VehicleDiagnosticTroubleCodes ToModel()
        {
            // Each stored property is copied one-to-one, keeping null Id and null dates as they
            // are. Color is computed from ReadDate and is not part of the copy.
            return new VehicleDiagnosticTroubleCodes()
            {
                Id = Id,
                Vin = Vin,
                Code = Code,
                Name = Name,
                Description = Description,
                Language = Language,
                SourceAddress = SourceAddress,
                Fmi = Fmi,
                Spn = Spn,
                DismissedDate = DismissedDate,
                ReadDate = ReadDate,
                CreationDate = CreationDate,
            };
        }
    }
}
