/*
 * One diagnostic trouble code reported for a vehicle, with its identifiers and its read, dismissed
 * and creation dates, plus display values derived from them; ToDTO copies the stored fields into a
 * VehicleDiagnosticTroubleCodesDTO.
 */
using System;
using Xamarin.Forms;

namespace DalleVik.Portable.Models
{
    public class VehicleDiagnosticTroubleCodes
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

        /// <summary>
        /// An unread code, with no ReadDate, uses RedDiagnosticCode; once ReadDate is set it
        /// switches to RedDiagnosticCodeRead, matching IsRead.
        /// </summary>
        public Color Color => !ReadDate.HasValue ? ColorPalette.RedDiagnosticCode : ColorPalette.RedDiagnosticCodeRead;

        /// <summary>
        /// Opacity and background stay fixed whatever the read state.
        /// </summary>
        public double IsReadOpacity => 1;

        public Color BackgroundColor => ColorPalette.White;

        public bool IsRead => ReadDate.HasValue;

        /// <summary>
        /// DateTime.MinValue means no date and gives an empty string. A date whose Date part equals
        /// today gives the localized Today word, a space and the local time in the short "t"
        /// pattern. Any other date goes through ToShortTimeFormat on the local time.
        /// </summary>
        public string DisplayCreatedDate
        {
            get
            {
                var dateOfRecord = CreationDate;
                if (CreationDate != DateTime.MinValue)
                {
                    if (dateOfRecord.Date == DateTime.Today)
                        return StringResources.Today + " " + dateOfRecord.ToLocalTime().ToString("t");
                    else
                        return dateOfRecord.ToLocalTime().ToShortTimeFormat();
                }
                return string.Empty;
            }
        }

        /// <summary>
        /// Only the twelve stored fields go into the DTO; the display properties are left out.
        /// </summary>
        public VehicleDiagnosticTroubleCodesDTO ToDTO()
        {
            return new VehicleDiagnosticTroubleCodesDTO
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
                CreationDate = CreationDate
            };
        }
    }
}
