/*
 * Inverts the toggle look defined in XAML: after loading, it renames ToggledOn and ToggledOff in
 * the ToggleStates group to each other, so the on appearance shows when off.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DalleVik.Portable.Controls.Buttons
{
    public partial class ToggleButtonSecondary
    {
        public ToggleButtonSecondary()
        {
            InitializeComponent();

            foreach (var visualStateGroup in VisualStateManager.GetVisualStateGroups(this))
            {
                if (visualStateGroup.Name != "ToggleStates")
                    continue;

                foreach (var visualState in visualStateGroup.States)
                {
                    switch (visualState.Name)
                    {
                        case "ToggledOn":
                            // Each state is visited once, so the names swap instead of both ending
                            // up the same.
                            visualState.Name = "ToggledOff";
                            break;
                        case "ToggledOff":
                            visualState.Name = "ToggledOn";
                            break;
                    }
                }
            }
        }
    }
}
