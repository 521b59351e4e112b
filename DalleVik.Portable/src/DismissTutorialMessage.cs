/*
 * Carries one control name as a string, passed in at construction.
 */
namespace DalleVik.Portable
{
    public class DismissTutorialMessage
    {
        public DismissTutorialMessage(string controlName)
        {
            ControlName = controlName;
        }

        public string ControlName { get; set; }
    }
}
