/*
 * Runs a set of sample dialogs through IUserDialogs and reports each answer with a toast through
 * Result. Each command is an expression-bodied property, so every read builds a new CommandEx.
 */
using System;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Splat;

namespace DalleVik.Portable.PageModels
{
    /// <summary>
    /// A debug screen that the configuration (debug) page opens: each command, named as its
    /// button, shows one kind of dialog and toasts the answer.
    /// </summary>
    public class DialogSamplePageModel : PageModelBase, IEnableLogger
    {
        readonly IUserDialogs dialogs;

        public DialogSamplePageModel(IUserDialogs dialogs) => this.dialogs = dialogs;

        public CommandEx ActionSheet => new CommandEx(async () => Result(await dialogs.ActionSheetAsync("ActionSheet", "Cancel", "Delete", "Option 1", "Option 2")));
        public CommandEx Alert => new CommandEx(() => dialogs.AlertAsync("Alert", "Alert", "OK"));
        public CommandEx Confirm => new CommandEx(async () => Result((await dialogs.ConfirmAsync("Confirm?", "Confirm", "Yes", "No")).ToString()));
        public CommandEx GetPhoto => new CommandEx(async () => Result(await dialogs.PickOrTakePhotoAsync("DialogSample.jpg", this)));
        public CommandEx Login => new CommandEx(async () => { var r = await dialogs.LoginAsync("Login", "User name and password"); Result(r.Ok ? r.LoginText : "Cancelled"); });
        /// <summary>
        /// Toasts one asterisk per typed character instead of the entered text.
        /// </summary>
        public CommandEx PromptSecure => new CommandEx(async () => { var r = await dialogs.PromptAsync(new PromptConfig { Title = "PromptSecure", Message = "Password", InputType = InputType.Password }); Result(r.Ok ? new string('*', r.Text.Length) : "Cancelled"); });
        public CommandEx Prompt => new CommandEx(async () => { var r = await dialogs.PromptAsync("Prompt"); Result(r.Ok ? r.Text : "Cancelled"); });
        public CommandEx Toast => new CommandEx(() => Result("Toast"));
        public CommandEx Loading => new CommandEx(() => ShowLoading(true));
        public CommandEx LoadingNoCancel => new CommandEx(() => ShowLoading(false));

        /// <summary>
        /// A null answer is toasted as "None".
        /// </summary>
        void Result(string text) => dialogs.Toast(text ?? "None");

        /// <summary>
        /// Shows a loading dialog for up to 30 steps of 100 ms, about three seconds, and stops
        /// early once the cancel action sets cancelled. The non-cancellable form passes neither a
        /// cancel action nor a cancel text.
        /// </summary>
        async Task ShowLoading(bool cancellable)
        {
            var cancelled = false;
            // The using block closes the loading dialog before the result toast appears.
            using (dialogs.Loading("Loading", cancellable ? () => cancelled = true : (Action)null, cancellable ? "Cancel" : null))
            {
                for (var i = 0; i < 30 && !cancelled; i++)
                    await Task.Delay(100);
            }
            Result(cancelled ? "Cancelled" : "Done");
        }
    }
}
