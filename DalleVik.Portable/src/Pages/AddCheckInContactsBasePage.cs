/*
 * Base class for the check-in contact pages that exposes a shared margin constant, Splat logging
 * through IEnableLogger, and a helper that wires a profile input cell's error binding and
 * invalid-state trigger.
 */
using DalleVik.Portable.Extensions;
using DalleVik.Portable.PageModels;
using DalleVik.Portable.Triggers;
using Splat;
using Xamarin.Forms;

namespace DalleVik.Portable.Pages
{
    public class AddCheckInContactsBasePage : PageBase, IEnableLogger
    {
        protected const int PageMargin = 20;

        /// <summary>
        /// Shows the invalid state only when the error value converts to true and InputTouched,
        /// read from the cell itself, is true; the exit action restores the valid look when either
        /// condition lapses.
        /// </summary>
        protected void AttachInputCellTriggers(ProfileInputCell inputCell, string errorBindingPath)
        {
            inputCell.SetBinding(ProfileInputCell.ErrorTextProperty,
                                errorBindingPath);

            var invalidTableCellTrigger = new MultiTrigger(typeof(ProfileInputCell));
            invalidTableCellTrigger.Conditions.Add(new BindingCondition
            {
                Binding = new Binding(errorBindingPath,
                                      converter: new ErrorStringValueConverter()),
                Value = true
            });

            invalidTableCellTrigger.Conditions.Add(new BindingCondition
            {
                Binding = new Binding(nameof(ProfileInputCell.InputTouched),
                                      source: inputCell),
                Value = true
            });

            invalidTableCellTrigger.EnterActions.Add(new CustomTableViewProfileInputCellInvalidTriggerAction());
            invalidTableCellTrigger.ExitActions.Add(new CustomTableViewProfileInputCellValidTriggerAction());

            inputCell.Triggers.Add(invalidTableCellTrigger);
        }
    }
}
