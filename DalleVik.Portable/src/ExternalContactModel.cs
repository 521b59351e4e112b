/*
 * Holds the contact details for one external party: an address, a coordinate, phone, website, name
 * and email fields. The constructor gives the email message and subject starting values.
 */
namespace DalleVik.Portable
{
    public class ExternalContactModel
    {
        /// <summary>
        /// Body and subject start as empty strings, while every other property starts null.
        /// </summary>
        public ExternalContactModel()
        {
            MessageBody = string.Empty;
            EmailSubject = string.Empty;
        }

        public DalleVik.Portable.Models.Address Address { get; set; }

        public string EmailAddress { get; set; }

        public string MessageBody { get; set; }

        public string EmailSubject { get; set; }

        public string Phone { get; set; }

        public string Website { get; set; }

        public string ContactName { get; set; }

        public DalleVik.Portable.Models.GeoCoordinate Coordinate { get; set; }
    }
}
