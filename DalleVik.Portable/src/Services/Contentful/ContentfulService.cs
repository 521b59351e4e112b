/*
 * Fetches a CMS entry by id and returns the string stored at its fields.html, or null when no
 * entry comes back or the entry has no fields object. The entry comes from the injected client, so
 * request errors surface from there.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Splat;

namespace DalleVik.Portable.Services.Contentful
{
	public class ContentfulService : IContentfulService
	{
		private readonly IContentfulServiceClient contenfulServiceClient;

		public ContentfulService(IContentfulServiceClient contentfulServiceClient)
		{
			this.contenfulServiceClient = contentfulServiceClient;
		}

		public async Task<string> GetHtmlContentByIdAsync(string cmsId, CancellationToken cancellationToken = default)
		{
			var entryItem = await this.contenfulServiceClient.GetById(cmsId, cancellationToken);

			if (entryItem == null)
				return null;

			var fields = entryItem.SelectToken("fields");

			if (fields == null)
				return null;

			return fields.Value<string>("html");
		}
	}
}
