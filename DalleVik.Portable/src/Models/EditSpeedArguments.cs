/*
 * Configures a speed picker for one speed type: its minimum and maximum, the step between values
 * and an optional preselected speed.
 */
using DalleVik.Portable.PageModels;

namespace DalleVik.Portable.Models
{
    public class EditSpeedArguments
    {
        /// <summary>
        /// With the defaults, the picker runs from 10 to 29 in steps of 1 with nothing selected;
        /// only SelectedSpeed can change later.
        /// </summary>
        public EditSpeedArguments(SpeedType type, int min = 10, int max = 29, int? selected = default, int valuesInterval = 1)
        {
            SpeedType = type;
            PickerMinSpeed = min;
            PickerMaxSpeed = max;
            SelectedSpeed = selected;
            PickerValuesInterval = valuesInterval;
        }

        public SpeedType SpeedType { get; }
        public int? SelectedSpeed { get; set; }
        public int PickerMinSpeed { get; }
        public int PickerMaxSpeed { get; }
        public int PickerValuesInterval { get; }
    }
}
