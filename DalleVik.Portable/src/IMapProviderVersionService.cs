/*
 * Holds settable map, third-party map and provider version strings plus an integer provider
 * revision.
 */
namespace DalleVik.Portable
{
    public interface IMapProviderVersionService
    {
        string MapVersion { get; set; }
        string ThirdPartyMapVersion { get; set; }
        string MapProviderVersion { get; set; }
        int MapProviderRevision { get; set; }
    }
}
