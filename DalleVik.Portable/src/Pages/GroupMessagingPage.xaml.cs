/*
 * Code-behind for a group chat page. It keeps the message list scrolled to the newest item, and it
 * updates the send icon and a remaining-character hint as the typed text changes. When the editor
 * gains focus, it widens the message box by sliding a help alert off to the left, and it narrows
 * the box again when the editor loses focus. OnAppearing hooks the page model's PropertyChanged
 * and the keyboard events and replaces the send command; OnDisappearing unhooks them, so the two
 * must stay paired. The expand and collapse paths share messageBoxExpanded and the saved right
 * margin, and both go through AnimateMessageBoxAsync.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using DalleVik.Portable.Extensions;
using DalleVik.Portable.Services;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.Xaml;
using static Xamarin.Forms.PlatformConfiguration.AndroidSpecific.Application;
using static Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page;

namespace DalleVik.Portable.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GroupMessagingPage : PageBase
    {
        /// <summary>
        /// Duration in milliseconds used for every expand and collapse animation of the message
        /// box.
        /// </summary>
        const uint AnimationLength = 100;

        /// <summary>
        /// Set at the start of an expansion or collapse rather than the end, so focusing again
        /// during a running expansion does not start a second one.
        /// </summary>
        bool messageBoxExpanded;
        /// <summary>
        /// Right margin captured by the last expansion and restored by the collapse. Before any
        /// expansion it is 0.
        /// </summary>
        double originalMessageFrameRightMargin;

        bool overlapReduce;
        /// <summary>
        /// Raises PropertyChanged only when the value actually changes. The page sets it to true
        /// once there are more than five messages.
        /// </summary>
        public bool OverlapReduce
        {
            get => overlapReduce;
            set
            {
                if (overlapReduce == value)
                {
                    return;
                }

                overlapReduce = value;
                OnPropertyChanged();
            }
        }

        IKeyboardService keyboardService { get; }

        IThreadInvocationHelper threadHelper { get; }

        /// <summary>
        /// Returns null when BindingContext is not this model type. Most handlers dereference it
        /// without checking, so the model must be bound before the page appears.
        /// </summary>
        PageModels.GroupMessagingPageModel PageModel => BindingContext as PageModels.GroupMessagingPageModel;
        bool IsViewMode => PageModel.IsViewMode;

        public GroupMessagingPage(IKeyboardService keyboardService, IThreadInvocationHelper threadHelper)
        {
            InitializeComponent();
            this.keyboardService = keyboardService;
            this.threadHelper = threadHelper;
        }

        protected override void OnAppearing()
        {
            // Resize makes the keyboard shrink the page instead of covering the entry. The Pan
            // mode set in OnDisappearing restores the default for other pages.
            App.Current.On<Android>().UseWindowSoftInputModeAdjust(Xamarin.Forms.PlatformConfiguration.AndroidSpecific.WindowSoftInputModeAdjust.Resize);
            // Jumps to the newest message without animation when the page opens.
            ScrollToEnd(false);

            // Replaced on every appearance so that sending through the command also scrolls to the
            // new last item. This overwrites any command the model assigned itself.
            PageModel.SendMessageCommand = new CommandEx(async () =>
            {
                await PageModel.SendMessage(PageModel.ActiveMessage);
                ScrollToEnd();
            });

            // Initial value. Later it is re-evaluated only when the model raises PropertyChanged
            // for Messages.
            OverlapReduce = PageModel.Messages.Count > 5;

            // Subscribed on each appearance and removed in OnDisappearing, which keeps exactly one
            // subscription as long as appear and disappear alternate.
            PageModel.PropertyChanged += PageModel_PropertyChanged;

            keyboardService.KeyboardShowing += KeyboardService_KeyboardShowing;
            keyboardService.KeyboardHiding += KeyboardService_KeyboardHiding;
        }

        protected override void OnDisappearing()
        {
            App.Current.On<Android>().UseWindowSoftInputModeAdjust(Xamarin.Forms.PlatformConfiguration.AndroidSpecific.WindowSoftInputModeAdjust.Pan);

            PageModel.PropertyChanged -= PageModel_PropertyChanged;

            keyboardService.KeyboardShowing -= KeyboardService_KeyboardShowing;
            keyboardService.KeyboardHiding -= KeyboardService_KeyboardHiding;
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            // A size change while typing, such as the page resizing under the keyboard, re-scrolls
            // so the last message stays visible.
            if (messageEntry?.IsFocused == true)
            {
                ScrollToEnd();
            }
        }

        void KeyboardService_KeyboardShowing(object sender, KeyboardHeightEventArgs e)
        {
            // Turns the iOS safe area off while the keyboard is up; the hiding handler turns it
            // back on.
            On<iOS>().SetUseSafeArea(false);
        }

        void KeyboardService_KeyboardHiding(object sender, KeyboardHeightEventArgs e)
        {
            On<iOS>().SetUseSafeArea(true);
        }

        void ScrollTo(object target, bool animate = true)
        {
            // Returns silently when there are no items or no target. The lookup copies the whole
            // source into a list, so it costs O(n). Any exception from the lookup or the scroll is
            // swallowed.
            if (collectionView?.ItemsSource == null || target == null)
            {
                return;
            }
            try
            {
                int index = collectionView?.ItemsSource?.Cast<object>()?.ToList().IndexOf(target) ?? -1;
                if (index != -1)
                {
                    collectionView.ScrollTo(target, position: ScrollToPosition.MakeVisible, animate: animate);
                }
            }
            catch { }
        }

        void ScrollToEnd(bool animate = true)
        {
            if (collectionView?.ItemsSource == null)
            {
                return;
            }
            try
            {
                // For an empty source LastOrDefault gives null, and nothing scrolls.
                object target = collectionView?.ItemsSource?.Cast<object>()?.LastOrDefault();
                if (target != null)
                {
                    ScrollTo(target, animate);
                }
            }
            catch { }
        }

        async void PageModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "ActiveMessage":
                    var message = PageModel.ActiveMessage;
                    // A null or empty message counts as length 0.
                    var messageLength = string.IsNullOrEmpty(PageModel.ActiveMessage) ? 0 : PageModel.ActiveMessage.Length;

                    if (Device.RuntimePlatform == Device.Android)
                    {
                        // Android swaps the icon image, while other platforms dim the same image
                        // to 0.3 opacity.
                        sendImage.Source = messageLength > 0 ? "IconSend.png" : "IconSendDisabled.png";

                        int maxLength = messageEntry.MaxLength;
                        int remainingCharacters = messageEntry.MaxLength - messageLength;

                        // The hint appears once ten or fewer characters remain. For example, with
                        // MaxLength 200 and 192 typed, remaining is 8 and the hint is gray; at 200
                        // typed, remaining is 0 and it turns red.
                        if (remainingCharacters <= 10)
                        {
                            characterLimitLabel.Text = String.Format(StringResources.GroupMessagingCharacterLimitHint, remainingCharacters, maxLength);
                            characterLimitLabel.TextColor = remainingCharacters == 0 ? ColorPalette.HintTextRed : ColorPalette.HintTextGray;
                            characterLimitLabel.IsVisible = true;
                        }
                        else
                        {
                            characterLimitLabel.IsVisible = false;
                            characterLimitLabel.Text = null;
                        }
                    }
                    else
                    {
                        characterLimitLabel.IsVisible = false;
                        characterLimitLabel.Text = null;
                        sendImage.Opacity = messageLength > 0 ? 1 : 0.3;
                    }

                    // The send icon stays shown while the editor is focused, or when unfocused
                    // text remains.
                    sendImage.IsVisible = messageEntry.IsFocused || !string.IsNullOrEmpty(message);

                    // A text change arriving while the editor is unfocused, for example a clear
                    // after sending, collapses an expanded box.
                    if (!messageEntry.IsFocused)
                    {
                        if (messageBoxExpanded)
                        {
                            await AnimateCollapsingMessageBoxAsync();
                        }
                    }

                    break;

                case nameof(PageModel.Messages):
                    OverlapReduce = PageModel.Messages.Count > 5;
                    break;
            }
        }

        /// <summary>
        /// Whitespace-only text is ignored, but the untrimmed text is what gets sent. Unlike the
        /// send command, this path does not scroll to the end.
        /// </summary>
        async void Editor_Completed(object sender, EventArgs e)
        {
            var editor = sender as Editor;

            if (editor != null)
            {
                if (string.IsNullOrEmpty(editor.Text?.Trim()))
                {
                    return;
                }

                await PageModel.SendMessage(editor.Text);

                if (DeviceInfo.Platform != DevicePlatform.Android)
                {
                    editor.Unfocus();
                }

                sendImage.IsVisible = false;
            }
        }

        /// <summary>
        /// The hint label is shown again if it still holds text from earlier typing. The expansion
        /// is started with Forget so the focus handler does not wait for it; it is skipped in view
        /// mode or when the box is already expanded. On Android the bottom tab bar is hidden while
        /// typing.
        /// </summary>
        void Editor_Focused(object sender, FocusEventArgs e)
        {
            var editor = sender as Editor;

            if (Device.RuntimePlatform == Device.Android)
            {
                sendImage.Source = string.IsNullOrEmpty(editor.Text) ? "IconSendDisabled.png" : "IconSend.png";
            }
            else
            {
                sendImage.Opacity = string.IsNullOrEmpty(editor.Text) ? 0.3 : 1;
            }

            sendImage.IsVisible = true;

            if (!string.IsNullOrEmpty(characterLimitLabel.Text))
            {
                characterLimitLabel.IsVisible = true;
            }

            if (!IsViewMode)
            {
                if (!messageBoxExpanded)
                {
                    AnimateExpandingMessageBoxAsync().Forget();
                }
            }

            if (Device.RuntimePlatform == Device.Android)
            {
                this.SetIsBottomTabBarVisible(false);
            }
        }

        /// <summary>
        /// Collapses only when the editor is empty, so an unsent draft keeps the box wide. The
        /// Android tab bar comes back.
        /// </summary>
        async void Editor_Unfocused(object sender, FocusEventArgs e)
        {
            var editor = sender as Editor;

            sendImage.IsVisible = string.IsNullOrEmpty(editor.Text) ? false : true;
            characterLimitLabel.IsVisible = false;

            if (!IsViewMode)
            {
                if (messageBoxExpanded && string.IsNullOrEmpty(editor.Text))
                {
                    await AnimateCollapsingMessageBoxAsync();
                }
            }
            if (Device.RuntimePlatform == Device.Android)
            {
                this.SetIsBottomTabBarVisible(true);
            }
        }

        void Frame_SizeChanged(object sender, EventArgs e)
        {
            var frame = sender as Frame;
            if (frame == null)
            {
                return;
            }

            // Half the height, capped at 25, gives a pill shape. A height of 40 gives a radius of
            // 20, and a height of 80 gives 25.
            float cornerRadius = (float)Math.Min(frame.Height / 2, 25);
            frame.CornerRadius = cornerRadius;
        }

        /// <summary>
        /// All targets are derived from current bounds. Example: help frame width 145 and message
        /// frame X 150, width 200. Then labelSpaceWidth is 100 (45 stays visible), the help frame
        /// moves to X -100, messageRect becomes X 50 and width 300, the message translation X is
        /// -50, and the new right margin is the original margin minus 50.
        /// </summary>
        async Task AnimateExpandingMessageBoxAsync()
        {
            messageBoxExpanded = true;

            var helpFrameRect = helpAlertFrame.Bounds;
            var labelSpaceWidth = helpFrameRect.Width - 45;
            helpFrameRect.X = -labelSpaceWidth;
            var messageRect = messageFrame.Bounds;
            messageRect.X -= labelSpaceWidth;
            messageRect.Width += labelSpaceWidth;

            double labelFadeTo = 0;
            double alertImageTranslateX = messageRect.X - helpAlertImage.X;
            double alertImageTranslateY = 0;
            double alertFrameTranslateX = helpFrameRect.X;
            double alertFrameTranslateY = helpFrameRect.Y;
            double messageFrameTranslateX = -messageRect.X;
            double messageFrameTranslateY = messageRect.Y;

            // Saved before animating so the collapse can restore the pre-expansion margin.
            originalMessageFrameRightMargin = messageFrame.Margin.Right;
            double messageFrameNewRightMargin = -messageRect.X + originalMessageFrameRightMargin;

            await AnimateMessageBoxAsync(
                labelFadeTo,
                alertImageTranslateX,
                alertImageTranslateY,
                alertFrameTranslateX,
                alertFrameTranslateY,
                messageFrameTranslateX,
                messageFrameTranslateY,
                messageFrameNewRightMargin,
                AnimationLength
            );
        }

        /// <summary>
        /// Returns every translation to 0 and label opacity to 1, and restores the margin saved by
        /// the last expansion.
        /// </summary>
        async Task AnimateCollapsingMessageBoxAsync()
        {
            messageBoxExpanded = false;

            double labelFadeTo = 1;
            double alertImageTranslateX = 0;
            double alertImageTranslateY = 0;
            double alertFrameTranslateX = 0;
            double alertFrameTranslateY = 0;
            double messageFrameTranslateX = 0;
            double messageFrameTranslateY = 0;

            double messageFrameNewRightMargin = originalMessageFrameRightMargin;

            await AnimateMessageBoxAsync(
                labelFadeTo,
                alertImageTranslateX,
                alertImageTranslateY,
                alertFrameTranslateX,
                alertFrameTranslateY,
                messageFrameTranslateX,
                messageFrameTranslateY,
                messageFrameNewRightMargin,
                AnimationLength
            );
        }

        async Task AnimateMessageBoxAsync(double labelFadeTo, double alertImageTranslateX, double alertImageTranslateY, double alertFrameTranslateX, double alertFrameTranslateY, double messageFrameTranslateX, double messageFrameTranslateY, double messageFrameNewRightMargin, uint animationLength = 100, Easing easing = null)
        {
            // Opacity is kept within 0 to 1.
            labelFadeTo = Math.Clamp(labelFadeTo, 0, 1);

            if (easing == null)
            {
                easing = Easing.Linear;
            }

            // All animations are gathered and awaited together, so they run concurrently over the
            // same duration. Views that are null are simply skipped.
            var animationList = new System.Collections.Generic.List<Task>();
            if (helpAlertLabel != null)
            {
                animationList.Add(helpAlertLabel.FadeTo(labelFadeTo, animationLength, easing));
            }

            if (helpAlertImage != null)
            {
                animationList.Add(helpAlertImage.TranslateTo(alertImageTranslateX, alertImageTranslateY, animationLength, easing));
            }
            if (helpAlertFrame != null)
            {
                animationList.Add(helpAlertFrame.TranslateTo(alertFrameTranslateX, alertFrameTranslateY, animationLength, easing));
            }

            string rightMarginAnimationName = "messageFrameMarginAnimation";

            if (messageFrame != null)
            {
                animationList.Add(messageFrame.TranslateTo(messageFrameTranslateX, messageFrameTranslateY, animationLength, easing));

                // Margin has no built-in tween, so a named custom Animation is run on the main
                // thread at 16 ms steps. Aborting the previous one by name first stops an expand
                // and a collapse from both driving the margin. The added task finishes once
                // Animate is started, not when the margin animation ends.
                animationList.Add(threadHelper.InvokeOnMainThreadAsync(() =>
                {
                    messageFrame.AbortAnimation(rightMarginAnimationName);

                    var messageFrameNewRightMarginAnimation = new Animation(
                        (r) =>
                            messageFrame.Margin = new Thickness(
                                messageFrame.Margin.Left,
                                messageFrame.Margin.Top,
                                r,
                                messageFrame.Margin.Bottom
                            ),
                        messageFrame.Margin.Right,
                        messageFrameNewRightMargin,
                        easing
                    );

                    messageFrame.Animate(
                        rightMarginAnimationName,
                        messageFrameNewRightMarginAnimation,
                        16,
                        animationLength,
                        easing: easing);
                }));
            }

            // If any animation task fails, every view is set directly to its target values, so the
            // layout still ends in the intended state.
            try
            {
                await Task.WhenAll(animationList);
            }
            catch
            {
                if (helpAlertLabel != null)
                {
                    helpAlertLabel.Opacity = labelFadeTo;
                }
                if (helpAlertImage != null)
                {
                    helpAlertImage.TranslationX = alertImageTranslateX;
                    helpAlertImage.TranslationY = alertImageTranslateY;
                }
                if (helpAlertFrame != null)
                {
                    helpAlertFrame.TranslationX = alertFrameTranslateX;
                    helpAlertFrame.TranslationY = alertFrameTranslateY;
                }
                if (messageFrame != null)
                {
                    messageFrame.TranslationX = messageFrameTranslateX;
                    messageFrame.TranslationY = messageFrameTranslateY;
                    messageFrame.AbortAnimation(rightMarginAnimationName);

                    messageFrame.Margin = new Thickness
                    (
                                messageFrame.Margin.Left,
                                messageFrame.Margin.Top,
                                messageFrameNewRightMargin,
                                messageFrame.Margin.Bottom
                    );
                }
            }
        }

        /// <summary>
        /// Any upward scroll (negative vertical delta) runs the load-more command. This fires on
        /// every such scroll event, so the command is invoked repeatedly.
        /// </summary>
        void CollectionView_Scrolled(object sender, ItemsViewScrolledEventArgs e)
        {
            if (e.VerticalDelta < 0)
            {
                PageModel.LoadMoreMessagesCommand.Execute(null);
            }
        }
    }
}
