// Stand-in for Acr.UserDialogs' IUserDialogs and UserDialogs.Instance: each dialog is written to the console; alerts and toasts only so, the others wait for the user's answer (Answers), else take their default (cancel) button.
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Acr.UserDialogs
{
    /// <summary>
    /// A dialog service that writes each call to the console as a tagged line. Dialogs that need an
    /// answer read it through Ask, which falls back to a default when Answers is unset; Choose
    /// loops until an answer names a button. ShowLoading and HideLoading share the loading field,
    /// so only one shared progress dialog is tracked at a time.
    /// </summary>
    public interface IProgressDialog : IDisposable
    {
        bool IsShowing { get; }
        void Show();
        void Hide();
    }

    public interface IUserDialogs
    {
        IDisposable Alert(string message, string title = null, string okText = null);
        IDisposable Alert(AlertConfig config);
        Task AlertAsync(string message, string title = null, string okText = null, CancellationToken? cancelToken = null);
        Task AlertAsync(AlertConfig config, CancellationToken? cancelToken = null);
        IDisposable Confirm(ConfirmConfig config);
        Task<bool> ConfirmAsync(string message, string title = null, string okText = null, string cancelText = null, CancellationToken? cancelToken = null);
        Task<bool> ConfirmAsync(ConfirmConfig config, CancellationToken? cancelToken = null);
        IDisposable ActionSheet(ActionSheetConfig config);
        Task<string> ActionSheetAsync(string title, string cancel, string destructive, params string[] buttons);
        Task<PromptResult> PromptAsync(string message, string text = null);
        Task<PromptResult> PromptAsync(PromptConfig config, CancellationToken? cancelToken = null);
        Task<LoginResult> LoginAsync(string title = null, string message = null, CancellationToken? cancelToken = null);
        IProgressDialog Loading(string title = null, Action onCancel = null, string cancelText = null, bool show = true, object maskType = null);
        void ShowLoading(string title = null);
        void HideLoading();
        IDisposable Toast(string title, TimeSpan? dismissTimer = null);
        IDisposable Toast(ToastConfig config);
    }

    public class UserDialogs : IUserDialogs
    {
        public static IUserDialogs Instance { get; set; } = new UserDialogs();

        private sealed class Shown : IDisposable
        {
            public void Dispose()
            {
            }
        }

        private sealed class ProgressDialog : IProgressDialog
        {
            private readonly string title;

            public ProgressDialog(string title)
            {
                this.title = title;
            }

            public bool IsShowing { get; private set; }

            public void Show()
            {
                IsShowing = true;
                Write("LOADING", title);
            }

            public void Hide()
            {
                if (IsShowing)
                {
                    IsShowing = false;
                    Write("LOADING DONE", title);
                }
            }

            public void Dispose() => Hide();
        }

        private ProgressDialog loading;

        private static void Write(string kind, string text) => Console.WriteLine($"[{kind}] {text}");

        public IDisposable Alert(string message, string title = null, string okText = null)
            => Alert(new AlertConfig { Message = message, Title = title, OkText = okText ?? "Ok" });

        public IDisposable Alert(AlertConfig config)
        {
            Write("ALERT", $"{config.Title}: {config.Message} -> {config.OkText}");
            // Acr.UserDialogs runs OnAction when the user dismisses the alert, but this stub runs
            // it at once, before returning.
            config.OnAction?.Invoke();
            return new Shown();
        }

        public Task AlertAsync(string message, string title = null, string okText = null, CancellationToken? cancelToken = null)
        {
            Alert(message, title, okText);
            // The cancel token is ignored and the returned task is already complete, whereas the
            // library's task completes only when the alert is dismissed.
            return Task.CompletedTask;
        }

        public Task AlertAsync(AlertConfig config, CancellationToken? cancelToken = null)
        {
            Alert(config);
            return Task.CompletedTask;
        }

        public IDisposable Confirm(ConfirmConfig config)
        {
            Write("CONFIRM", $"{config.Title}: {config.Message} [{config.OkText}/{config.CancelText}]");
            _ = Choose(new[] { config.OkText, config.CancelText }, config.CancelText).ContinueWith(t => config.OnAction?.Invoke(t.Result == config.OkText), TaskContinuationOptions.ExecuteSynchronously);
            return new Shown();
        }

        public Task<bool> ConfirmAsync(string message, string title = null, string okText = null, string cancelText = null, CancellationToken? cancelToken = null)
            => ConfirmAsync(new ConfirmConfig { Message = message, Title = title, OkText = okText ?? "Ok", CancelText = cancelText ?? "Cancel" }, cancelToken);

        public async Task<bool> ConfirmAsync(ConfirmConfig config, CancellationToken? cancelToken = null)
        {
            Write("CONFIRM", $"{config.Title}: {config.Message} [{config.OkText}/{config.CancelText}]");
            return await Choose(new[] { config.OkText, config.CancelText }, config.CancelText) == config.OkText;
        }

        public IDisposable ActionSheet(ActionSheetConfig config)
        {
            var options = System.Linq.Enumerable.ToList(config.Options);
            if (config.Destructive != null) options.Add(config.Destructive);
            if (config.Cancel != null) options.Add(config.Cancel);
            Write("ACTION SHEET", $"{config.Title}: {string.Join(" | ", System.Linq.Enumerable.Select(options, o => o.Text))}");
            _ = Choose(System.Linq.Enumerable.ToArray(System.Linq.Enumerable.Select(options, o => o.Text)), config.Cancel?.Text)
                .ContinueWith(t => options.Find(o => o.Text == t.Result)?.Action?.Invoke(), TaskContinuationOptions.ExecuteSynchronously);
            return new Shown();
        }

        public Task<string> ActionSheetAsync(string title, string cancel, string destructive, params string[] buttons)
        {
            var choices = new System.Collections.Generic.List<string>(buttons);
            if (destructive != null) choices.Add(destructive);
            if (cancel != null) choices.Add(cancel);
            Write("ACTION SHEET", $"{title}: {string.Join(" | ", choices)}");
            return Choose(choices.ToArray(), cancel);
        }

        public async Task<PromptResult> PromptAsync(string message, string text = null)
        {
            Write("PROMPT", $"{message} \"{text}\" [ok/cancel/your text]");
            var answer = await Ask("ok");
            return answer == "cancel" ? new PromptResult(false, string.Empty) : new PromptResult(true, answer == "ok" ? text ?? string.Empty : answer);
        }

        public async Task<PromptResult> PromptAsync(PromptConfig config, CancellationToken? cancelToken = null)
        {
            Write("PROMPT", $"{config.Title}: {config.Message} ({config.InputType}) [your text/cancel]");
            var answer = await Ask("cancel");
            return answer == "cancel" ? new PromptResult(false, string.Empty) : new PromptResult(true, answer);
        }

        public async Task<LoginResult> LoginAsync(string title = null, string message = null, CancellationToken? cancelToken = null)
        {
            Write("LOGIN", $"{title}: {message} [your user name/cancel]");
            var answer = await Ask("cancel");
            return answer == "cancel" ? new LoginResult(false, string.Empty) : new LoginResult(true, answer);
        }

        /// <summary>Where a dialog that waits gets the user's answer, as a line (the host gives it the next line typed); unset, each dialog takes its default button at once.</summary>
        public static Func<Task<string>> Answers { get; set; }

        private static async Task<string> Ask(string byDefault)
        {
            var answer = Answers == null ? byDefault : (await Answers())?.Trim() ?? byDefault;
            Write("ANSWER", answer);
            return answer;
        }

        /// <summary>One of the dialog's buttons: `ok` is the first, `cancel` the default, else the one whose text is given.</summary>
        private static async Task<string> Choose(string[] choices, string byDefault)
        {
            for (;;)
            {
                var answer = await Ask("cancel");
                if (answer == "cancel") return byDefault;
                var chosen = answer == "ok" && choices.Length > 0 ? choices[0] : Array.Find(choices, c => string.Equals(c, answer, StringComparison.OrdinalIgnoreCase));
                if (chosen != null) return chosen;
                Write("ANSWER", "one of: ok, cancel, " + string.Join(", ", choices));
            }
        }

        /// <summary>
        /// onCancel, cancelText and maskType are ignored, so no cancel button is ever shown, unlike
        /// the library, which shows one when onCancel is given.
        /// </summary>
        public IProgressDialog Loading(string title = null, Action onCancel = null, string cancelText = null, bool show = true, object maskType = null)
        {
            var dialog = new ProgressDialog(title);
            if (show)
            {
                dialog.Show();
            }

            return dialog;
        }

        public void ShowLoading(string title = null)
        {
            loading?.Hide();
            loading = (ProgressDialog)Loading(title);
        }

        public void HideLoading()
        {
            loading?.Hide();
            loading = null;
        }

        /// <summary>
        /// dismissTimer is ignored, so the toast keeps ToastConfig's default duration; the library
        /// uses it as the toast's duration.
        /// </summary>
        public IDisposable Toast(string title, TimeSpan? dismissTimer = null) => Toast(new ToastConfig(title));

        public IDisposable Toast(ToastConfig config)
        {
            Write("TOAST", config.Message);
            return new Shown();
        }
    }

}
