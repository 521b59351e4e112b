/*
 * A drawer that carries an optional parent model and a back-navigation command.
 */
namespace DalleVik.Portable.PageModels.MapTab.TopDrawerViewModel
{
    public interface IDrawerWithNavigation
    {
        object? ParentModel { get; set; }
        CommandEx NavigateBackCommand { get; }
    }
}
