/*
 * Builds RidePlanningButtonViewModel instances for ride planning. Each starts from
 * GetBasicRidePlanningButton, which sets the command and, when text is non-empty, the stop number
 * text. The public helpers then set the label, color and flags, and the two collection builders
 * order the buttons for an existing or a new control point.
 */
using System.Collections.ObjectModel;
using DalleVik.Portable.PageModels;
using Xamarin.Forms;

namespace DalleVik.Portable
{
    public static class DynamicButtonGenerator
    {
        public static ObservableCollection<RidePlanningButtonViewModel> GenerateRidePlanningExistingControlPointButtons(CommandEx addControlPointCommand, CommandEx deleteCommand, CommandEx convertToStopCommand, string addbtnTxt, Color color)
        {
            // The order is done, delete, add. The delete button gets null text, so it has no stop
            // number text and no label although ShowStopNumber is true.
            return new ObservableCollection<RidePlanningButtonViewModel>
            {
                GetRidePlanningDoneButton(addControlPointCommand),
                GetRidePlanningDeleteButton(deleteCommand, null, true, color),
                GetRidePlanningAddButton(convertToStopCommand, addbtnTxt, color)
            };
        }

        public static ObservableCollection<RidePlanningButtonViewModel> GenerateRidePlanningNewControlPointButtons(CommandEx addViaPointCommand, CommandEx convertToStopCommand, string addbtnTxt, Color color)
        {
            // The same set as for an existing control point, minus the delete button.
            return new ObservableCollection<RidePlanningButtonViewModel>
            {
                GetRidePlanningDoneButton(addViaPointCommand),
                GetRidePlanningAddButton(convertToStopCommand, addbtnTxt, color)
            };
        }

        public static RidePlanningButtonViewModel GetRidePlanningStartButton(CommandEx command, Color color)
        {
            // The start button is always numbered "1".
            var button = GetBasicRidePlanningButton(command, "1");
            button.ShowStopNumber = true;
            button.StopColor = color;
            button.Text = StringResources.RidePlanningStartHere;

            return button;
        }

        public static RidePlanningButtonViewModel GetRidePlanningSetLocationButton(CommandEx command, string text, Color color)
        {
            var button = GetBasicRidePlanningButton(command, text);
            button.ShowStopNumber = true;
            button.Text = StringResources.RidePlanningSetLocation;
            button.StopColor = color;

            return button;
        }

        public static RidePlanningButtonViewModel GetRidePlanningAddButton(CommandEx command, string text, Color color)
        {
            var button = GetBasicRidePlanningButton(command, text);
            // The number is shown only when text was supplied, since otherwise StopNumberText
            // stays unset.
            button.ShowStopNumber = !string.IsNullOrEmpty(text);
            button.Text = StringResources.RidePlanningAdd;
            button.StopColor = color;

            return button;
        }

        public static RidePlanningButtonViewModel GetRidePlanningDeleteButton(CommandEx command, string text, bool showStopNumber, Color color)
        {
            var button = GetBasicRidePlanningButton(command, text);
            button.ShowStopNumber = showStopNumber;
            button.IsDelete = true;
            // For delete buttons the same text serves as both the stop number and the label.
            button.Text = text;
            button.StopColor = color;

            return button;
        }

        /// <summary>
        /// Done buttons get no color, stop number or flags; they carry only the command and the
        /// label.
        /// </summary>
        public static RidePlanningButtonViewModel GetRidePlanningDoneButton(CommandEx command)
        {
            var button = GetBasicRidePlanningButton(command);
            button.Text = StringResources.DoneString;
            return button;
        }

        public static RidePlanningButtonViewModel GetRidePlanningControlPtDoneButton(CommandEx command)
        {
            // Builds the same button as GetRidePlanningDoneButton.
            var button = GetBasicRidePlanningButton(command);
            button.Text = StringResources.DoneString;
            return button;
        }

        private static RidePlanningButtonViewModel GetBasicRidePlanningButton(CommandEx command, string text = null)
        {
            var button = new RidePlanningButtonViewModel
            {
                Command = command
            };

            // A null or empty text leaves StopNumberText at its default.
            if(!string.IsNullOrEmpty(text))
            {
                button.StopNumberText = text;
            }

            return button;
        }
    }
}
