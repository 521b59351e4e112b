/*
 * Declares fetching HTML content for a CMS id, with optional cancellation.
 */
using System.Threading;
using System.Threading.Tasks;

namespace DalleVik.Portable.Services.Contentful
{
	public interface IContentfulService
	{
		Task<string> GetHtmlContentByIdAsync(string cmsId, CancellationToken cancellationToken = default);
	}
}
