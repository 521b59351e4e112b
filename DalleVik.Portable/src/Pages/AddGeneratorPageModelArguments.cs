/*
 * Holds the page mode and generator passed to a page.
 */
namespace DalleVik.Portable.Pages
{
    public class AddGeneratorPageModelArguments
    {
        public AddOrEditGeneratorDetailsPageModeValue PageMode { get; set; }
        public Models.Generator Generator { get; set; }
    }
}
