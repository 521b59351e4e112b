/*
 * Contract to post a Feedback object, with an optional cancellation token source.
 */
using DalleVik.Portable.Models;
using System.Threading;
using System.Threading.Tasks;

namespace DalleVik.Portable.Services
{
    public interface IFeedbackServiceClient 
    {
        Task Post(Feedback feedback, CancellationTokenSource tokenSource = null);
    }
}
