/*
 * Builds the public request pipeline: responses are logged around an authenticating layer, which
 * sets the Authorization header on a lazily resolved HttpClient before each GET.
 */
using System.Net.Http;
using System.Net.Http.Headers;

namespace DalleVik.Portable.Services
{
    public class PublicHttpServiceClient : LoggedHttpServiceClient
    {   
        public PublicHttpServiceClient(IAuthStateService authStateService, IDiagnosticService diagnosticService) : base(new AuthenticatedHttpServiceClient(new HttpServiceClient(), authStateService), diagnosticService)
        {            
        }
    }
}
