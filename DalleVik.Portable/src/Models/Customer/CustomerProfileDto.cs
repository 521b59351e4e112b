/*
 * Carries a customer's names, addresses and phones between CustomerProfile and the server. The
 * copying constructor snapshots the profile's collections into new lists. ConvertToCustomerProfile
 * turns null lists back into empty ones.
 */
using System.Collections.Generic;
using System.Linq;

namespace DalleVik.Portable.Models.Customer
{
    /// <summary>The customer profile as the server keeps it; the app patches its names and phones.</summary>
    public class CustomerProfileDto
    {
        public CustomerProfileDto()
        {
        }

        public CustomerProfileDto(CustomerProfile customerProfile)
        {
            FirstName = customerProfile.FirstName;
            LastName = customerProfile.LastName;
            // ToList builds new lists, so adding to or removing from the profile's collections
            // later does not change this DTO; a null collection stays null.
            Addresses = customerProfile.Addresses?.ToList();
            Phones = customerProfile.Phones?.ToList();
        }

        public string FirstName { get; set; }

        public string LastName { get; set; }

        public List<CustomerAddress> Addresses { get; set; }

        public List<CustomerPhone> Phones { get; set; }

        public CustomerProfile ConvertToCustomerProfile()
        {
            // Null lists become empty ones, so the resulting profile's Addresses and Phones are
            // not null.
            return new CustomerProfile
            {
                FirstName = FirstName,
                LastName = LastName,
                Addresses = Addresses ?? new List<CustomerAddress>(),
                Phones = Phones ?? new List<CustomerPhone>()
            };
        }
    }
}
