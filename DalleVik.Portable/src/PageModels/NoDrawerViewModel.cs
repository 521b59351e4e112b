/*
 * Empty drawer view model used as a marker meaning no drawer is open.
 */
namespace DalleVik.Portable.PageModels
{
    public class NoDrawerViewModel : DrawerViewModel
    {
        public NoDrawerViewModel()
        {

        }
    }
}
