// Stand-in for the Acr.UserDialogs dialog configurations (Acr.UserDialogs package).
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace Acr.UserDialogs
{
    /// <summary>
    /// Option and result types for the dialog service. Configs are filled through setters or
    /// through chained Set and Add calls that return the same instance. A ToastConfig copies the
    /// static default colours when it is constructed, so changing those defaults later leaves
    /// toasts already configured unchanged.
    /// </summary>
    public enum ToastPosition { Top, Bottom }

    public class AlertConfig
    {
        public string Title { get; set; }
        public string Message { get; set; }
        public string OkText { get; set; } = "Ok";
        public Action OnAction { get; set; }
    }

    public class ConfirmConfig
    {
        public string Title { get; set; }
        public string Message { get; set; }
        public string OkText { get; set; } = "Ok";
        public string CancelText { get; set; } = "Cancel";
        public Action<bool> OnAction { get; set; }
    }

    public class ActionSheetOption
    {
        public ActionSheetOption(string text, Action action = null, string itemIcon = null)
        {
            Text = text;
            Action = action;
            ItemIcon = itemIcon;
        }

        public string Text { get; set; }
        public Action Action { get; set; }
        public string ItemIcon { get; set; }
    }

    public class ActionSheetConfig
    {
        public string Title { get; set; }
        public ActionSheetOption Cancel { get; set; }
        public ActionSheetOption Destructive { get; set; }
        public IList<ActionSheetOption> Options { get; } = new List<ActionSheetOption>();

        public ActionSheetConfig SetTitle(string title)
        {
            Title = title;
            return this;
        }

        public ActionSheetConfig Add(string text, Action action = null, string icon = null)
        {
            Options.Add(new ActionSheetOption(text, action, icon));
            return this;
        }
    }

    public enum InputType { Default, Password }

    public class PromptConfig
    {
        public string Title { get; set; }
        public string Message { get; set; }
        public InputType InputType { get; set; }
    }

    public class LoginResult
    {
        public LoginResult(bool ok, string loginText)
        {
            Ok = ok;
            LoginText = loginText;
        }

        public bool Ok { get; }
        public string LoginText { get; }
    }

    public class PromptResult
    {
        public PromptResult(bool ok, string text)
        {
            Ok = ok;
            Text = text;
        }

        public bool Ok { get; }
        public string Text { get; }
    }

    public class ToastConfig
    {
        public static Color? DefaultMessageTextColor { get; set; }
        public static Color? DefaultBackgroundColor { get; set; }

        public ToastConfig(string message)
        {
            Message = message;
        }

        public string Message { get; set; }
        public Color? MessageTextColor { get; set; } = DefaultMessageTextColor;
        public Color? BackgroundColor { get; set; } = DefaultBackgroundColor;
        public TimeSpan Duration { get; set; } = TimeSpan.FromSeconds(3);
        public ToastPosition Position { get; set; } = ToastPosition.Bottom;

        public ToastConfig SetMessageTextColor(Color color)
        {
            MessageTextColor = color;
            return this;
        }

        public ToastConfig SetBackgroundColor(Color color)
        {
            BackgroundColor = color;
            return this;
        }

        public ToastConfig SetDuration(int milliseconds) => SetDuration(TimeSpan.FromMilliseconds(milliseconds));

        public ToastConfig SetDuration(TimeSpan duration)
        {
            Duration = duration;
            return this;
        }

        public ToastConfig SetPosition(ToastPosition position)
        {
            Position = position;
            return this;
        }
    }
}
