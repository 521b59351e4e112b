using System.Net.Http;
using DalleVik.Portable.Storage;

namespace DalleVik.Portable.Services
{
    public abstract partial class ServiceClientBase
    {
        /// <summary>
        /// The older clients' form: the bearer token is the stored user's access token.
        /// </summary>
        protected ServiceClientBase(UserRepository userRepository, ConfigurationRepository configurationRepository, ILoginUIService loginService)
            : this((HttpClient)null, null)
        {
            this.userRepository = userRepository;
        }
    }
}
