/*
 * Base page for profile forms. It supplies a helper that links an input cell's error text to a
 * model property and switches the cell between invalid and valid styling.
 */
using Splat;
using Xamarin.Forms;
using DalleVik.Portable.Controls;
using DalleVik.Portable.Controls.Buttons;
using DalleVik.Portable.Extensions;
using DalleVik.Portable.PageModels;
using DalleVik.Portable.Triggers;

namespace DalleVik.Portable.Pages
{
    public class CustomerProfileBasePage : PageBase, IEnableLogger
    {
        protected const int PageMargin = 15;

        protected void AttachInputCellTriggers(ProfileInputCell inputCell, string errorBindingPath)
        {
            // Attach the ErrorText property to be displayed
            inputCell.SetBinding(ProfileInputCell.ErrorTextProperty, errorBindingPath);

            // Attach the invalid/valid input trigger
            var multiTrigger = new MultiTrigger(typeof(ProfileInputCell));
            // The trigger enters only when both conditions hold: the value at errorBindingPath
            // converts to true through ErrorStringValueConverter, and the cell's InputTouched is
            // true. An untouched field with an error stays unstyled, and once either condition
            // clears, the valid action runs.
            multiTrigger.Conditions.Add(new BindingCondition
            {
                Binding = new Binding(errorBindingPath, converter: new ErrorStringValueConverter()),
                Value = true
            });
            // The source is the cell itself, so InputTouched is read from the cell while the error
            // path resolves against its BindingContext.
            multiTrigger.Conditions.Add(new BindingCondition
            {
                Binding = new Binding("InputTouched", source: inputCell),
                Value = true
            });

            multiTrigger.EnterActions.Add(new CustomTableViewProfileInputCellInvalidTriggerAction());
            multiTrigger.ExitActions.Add(new CustomTableViewProfileInputCellValidTriggerAction());
            inputCell.Triggers.Add(multiTrigger);
        }
    }
}
