/*
 * Declares a client that returns a CMS entry by id as a Newtonsoft JObject.
 */
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace DalleVik.Portable.Services.Contentful
{
	public interface IContentfulServiceClient
	{
		Task<JObject> GetById(string cmsId, CancellationToken cancellationToken = default);
	}
}
