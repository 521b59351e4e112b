/*
 * Memberless marker interface over IIviAdapter for on-road 2018 adapters.
 */
using DalleVik.Portable.Ivi.Polaris;

namespace DalleVik.Portable.Ivi.Dortabex.OnRoad2018
{
    public interface IDortabexOnRoad2018IviAdapter : IIviAdapter
    {
    }
}
