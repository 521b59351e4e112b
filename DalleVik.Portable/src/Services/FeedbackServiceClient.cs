/*
 * Posts user feedback to the "feedback" endpoint as a FeedbackDto through the shared
 * service-client base. Null feedback is logged and rejected with ArgumentNullException. A
 * non-success status throws from EnsureSuccessStatusCode to the caller; nothing here catches it.
 */
namespace DalleVik.Portable.Services
{
    using System;
    using System.Threading;
    using System.Threading.Tasks;
    using DalleVik.Portable.Models;
    using Splat;

    public class FeedbackServiceClient : ServiceClientBase, IFeedbackServiceClient, IEnableLogger
    {
        private string controllerName = "feedback";
        public FeedbackServiceClient(System.Net.Http.HttpClient httpClient, IAuthStateService authService)
            : base(httpClient, authService)
        {
        }

        public async Task Post(Feedback feedback, CancellationTokenSource tokenSource = null)
        {
            if (feedback == null)
            {
                this.Log().Debug("FeedbackServiceClient.Post - null feedback object");
                throw new ArgumentNullException();
            }

            var feedbackdto = new FeedbackDto(feedback);
            // The caller's token source is forwarded to the base POST request.
            using (var response = await this.MakePostRequest(this.controllerName, feedbackdto, tokenSource: tokenSource))
            {
                response.EnsureSuccessStatusCode();
            }
        }
    }
}
