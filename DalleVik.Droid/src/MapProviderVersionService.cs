/*
 * Holds the map version values, where MapVersion starts at AppConfig.DefaultMapVersion and ignores
 * null assignments.
 */
using DalleVik.Portable;

namespace DalleVik.Droid
{
	public class MapProviderVersionService : IMapProviderVersionService
	{
		private string mapVersion = AppConfig.DefaultMapVersion;
		
		public string MapVersion
		{
			get
			{
				return mapVersion;
			}

			set
			{
				// Assigning null keeps the previous version.
				if (value != null)
				{
					mapVersion = value;
				}
			}
		}

		public string ThirdPartyMapVersion { get; set; }
		public string MapProviderVersion { get; set; }
		public int MapProviderRevision { get; set; }
	}
}
