/*
 * Declares the client for the customer profile. It reads the profile, updates first name, last
 * name, phone or address one field at a time, and requests a password change by email. Each update
 * takes an optional CancellationTokenSource.
 */
using DalleVik.Portable.Models.Customer;
using System.Threading.Tasks;
using System.Threading;

namespace DalleVik.Portable.Services.Customer
{
    public interface ICustomerProfileServiceClient
    {
        Task<CustomerProfile> GetCustomerProfile(bool forceUpdate = false);

        Task UpdateCustomerProfileFirstName(CustomerProfile profile, CancellationTokenSource tokenSource = null);

        Task UpdateCustomerProfileLastName(CustomerProfile profile, CancellationTokenSource tokenSource = null);

        Task UpdateCustomerProfilePhone(CustomerProfile profile, CancellationTokenSource tokenSource = null);

        Task UpdateCustomerProfileAddress(CustomerAddress address, CancellationTokenSource tokenSource = null);

        Task<bool> ChangePassword(string email);
    }
}
