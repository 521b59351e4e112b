/*
 * Carries one boolean, fixed at construction, that is copied from the constructor argument.
 */
namespace DalleVik.Portable.Models
{
    public class IsModalMapMessage
    {
        public IsModalMapMessage(bool isModalNaviagtion)
        {
            IsModalNavigation = isModalNaviagtion;
        }

        public bool IsModalNavigation { get; private set; }

    }
}
