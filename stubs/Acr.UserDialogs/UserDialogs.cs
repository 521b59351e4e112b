// Stand-in for Acr.UserDialogs' IUserDialogs and UserDialogs.Instance: each dialog is written to the console and answered with its default (cancel/ok) button.
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Acr.UserDialogs
{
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
            config.OnAction?.Invoke();
            return new Shown();
        }

        public Task AlertAsync(string message, string title = null, string okText = null, CancellationToken? cancelToken = null)
        {
            Alert(message, title, okText);
            return Task.CompletedTask;
        }

        public Task AlertAsync(AlertConfig config, CancellationToken? cancelToken = null)
        {
            Alert(config);
            return Task.CompletedTask;
        }

        public IDisposable Confirm(ConfirmConfig config)
        {
            Write("CONFIRM", $"{config.Title}: {config.Message} [{config.OkText}/{config.CancelText}] -> {config.CancelText}");
            config.OnAction?.Invoke(false);
            return new Shown();
        }

        public Task<bool> ConfirmAsync(string message, string title = null, string okText = null, string cancelText = null, CancellationToken? cancelToken = null)
            => ConfirmAsync(new ConfirmConfig { Message = message, Title = title, OkText = okText ?? "Ok", CancelText = cancelText ?? "Cancel" }, cancelToken);

        public Task<bool> ConfirmAsync(ConfirmConfig config, CancellationToken? cancelToken = null)
        {
            Confirm(config);
            return Task.FromResult(false);
        }

        public IDisposable ActionSheet(ActionSheetConfig config)
        {
            Write("ACTION SHEET", $"{config.Title}: {string.Join(" | ", System.Linq.Enumerable.Select(config.Options, o => o.Text))} -> {config.Cancel?.Text}");
            config.Cancel?.Action?.Invoke();
            return new Shown();
        }

        public Task<string> ActionSheetAsync(string title, string cancel, string destructive, params string[] buttons)
        {
            Write("ACTION SHEET", $"{title}: {string.Join(" | ", buttons)} -> {cancel}");
            return Task.FromResult(cancel);
        }

        public Task<PromptResult> PromptAsync(string message, string text = null)
        {
            Write("PROMPT", $"{message} -> Ok \"{text}\"");
            return Task.FromResult(new PromptResult(true, text ?? string.Empty));
        }

        public Task<PromptResult> PromptAsync(PromptConfig config, CancellationToken? cancelToken = null)
        {
            Write("PROMPT", $"{config.Title}: {config.Message} ({config.InputType}) -> Cancel");
            return Task.FromResult(new PromptResult(false, string.Empty));
        }

        public Task<LoginResult> LoginAsync(string title = null, string message = null, CancellationToken? cancelToken = null)
        {
            Write("LOGIN", $"{title}: {message} -> Cancel");
            return Task.FromResult(new LoginResult(false, string.Empty));
        }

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

        public IDisposable Toast(string title, TimeSpan? dismissTimer = null) => Toast(new ToastConfig(title));

        public IDisposable Toast(ToastConfig config)
        {
            Write("TOAST", config.Message);
            return new Shown();
        }
    }

}
