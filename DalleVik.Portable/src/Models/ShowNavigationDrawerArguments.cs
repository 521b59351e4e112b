/*
 * Carries an untyped parameter and an optional parent entity, both fixed at construction; the
 * one-argument constructor leaves ParentEntity null.
 */
namespace DalleVik.Portable.Models
{
    public class ShowNavigationDrawerArguments
    {
        public ShowNavigationDrawerArguments(object parameter, object parentEntity)
        {
            Parameter = parameter;
            ParentEntity = parentEntity;
        }

        public ShowNavigationDrawerArguments(object parameter) : this(parameter, null)
        {
        }

        public object Parameter { get; private set; }

        public object ParentEntity { get; private set; }
    }
}
