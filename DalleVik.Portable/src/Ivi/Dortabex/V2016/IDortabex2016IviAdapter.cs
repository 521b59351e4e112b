/*
 * Memberless marker interface over IIviAdapter for the 2016 display's adapter.
 */
using DalleVik.Portable.Ivi.Polaris;

namespace DalleVik.Portable.Ivi.Dortabex.V2016
{
    public interface IDortabex2016IviAdapter : IIviAdapter
    {
    }
}
