/*
 * Two memberless marker interfaces: the 2017 display handler and its adapter.
 */
using DalleVik.Portable.Ivi.Polaris;

namespace DalleVik.Portable.Ivi.Dortabex.V2017
{
    public interface IDortabex2017IviHandler : IGroupRideDortabexDisplayHandler
    {
    }

    public interface IDortabex2017IviAdapter : IIviAdapter
    {
    }
}
