/*
 * Renders one chat message as a colored bubble with a tail, a body label and a details label whose
 * spans hold sender, separator and local time. Each bindable property has a static callback that
 * writes the new value straight into the named child views, so the screen follows both bindings
 * and direct property sets. Most callbacks are propertyChanging hooks that run before the value is
 * stored. The two error-state properties use propertyChanged and rebuild the details line from
 * stored values. Every color change passes through UpdateMessageColor, which remembers the last
 * non-red color so the help-alert highlight can be undone.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;
using DalleVik.Portable.Controls;
using DalleVik.Portable.I18n;
using DalleVik.Portable.Models;

namespace DalleVik.Portable.Controls
{
    [XamlCompilation (XamlCompilationOptions.Compile)]
    public partial class MessageBubble : StackLayout
    {
        /// <summary>
        /// Last color applied that was not the help-alert red; Handle_OnIsHelpAlertChanged falls
        /// back to it when the alert is cleared or the bubble is not right-aligned. Until
        /// UpdateMessageColor first runs it holds the struct's default value.
        /// </summary>
        private Color originalColor;

        /// <summary>
        /// Registered with propertyChanging, so the callback runs before the store: inside it the
        /// Message getter still returns the previous text. Assigning an equal value fires no
        /// callback at all.
        /// </summary>
        public static readonly BindableProperty MessageProperty = BindableProperty.Create (nameof (Message), 
                                                                                           typeof (string), 
                                                                                           typeof (MessageBubble), 
                                                                                           string.Empty, 
                                                                                           propertyChanging: Handle_OnMessageChanged);
        public static readonly BindableProperty SenderProperty = BindableProperty.Create (nameof (Sender), 
                                                                                          typeof (string), 
                                                                                          typeof (MessageBubble), 
                                                                                          string.Empty, 
                                                                                          propertyChanging: Handle_OnSenderChanged);
        /// <summary>
        /// Null is a valid value here; the callback then blanks the time span instead of formatting
        /// a date.
        /// </summary>
        public static readonly BindableProperty TimestampProperty = BindableProperty.Create (nameof (Timestamp),
                                                                                             typeof (DateTime?),
                                                                                             typeof (MessageBubble),
                                                                                             null,
                                                                                             propertyChanging: Handle_OnTimestampChanged);
        /// <summary>
        /// The callback runs only on a change, so the default color is not pushed into the frame by
        /// this code; the first real assignment is what colors the bubble.
        /// </summary>
        public static readonly BindableProperty MessageColorProperty = BindableProperty.Create (nameof (MessageColor), 
                                                                                                typeof (Color), 
                                                                                                typeof (MessageBubble), 
                                                                                                ColorPalette.PrimaryAppColor,
                                                                                                propertyChanging: Handle_OnMessageColorChanged);
        /// <summary>
        /// Its callback compares the incoming value with the still-stored old one to decide whether
        /// the tail must be flipped back.
        /// </summary>
        public static readonly BindableProperty RightAlignedProperty = BindableProperty.Create (nameof (RightAligned), 
                                                                                                typeof (bool), 
                                                                                                typeof (MessageBubble), 
                                                                                                false, 
                                                                                                propertyChanging: Handle_OnRightAlignedChanged);
        /// <summary>
        /// Defaults to true, so the details label and margin are only adjusted by code once this is
        /// set to false or toggled back.
        /// </summary>
        public static readonly BindableProperty ShowSenderInfoProperty = BindableProperty.Create (nameof (ShowSenderInfo), 
                                                                                                  typeof (bool), 
                                                                                                  typeof (MessageBubble), 
                                                                                                  true, 
                                                                                                  propertyChanging: Handle_OnShowSenderInfoChanged);
        public static readonly BindableProperty IsHelpAlertProperty = BindableProperty.Create (nameof (IsHelpAlert), 
                                                                                               typeof (bool), 
                                                                                               typeof (MessageBubble), 
                                                                                               false, 
                                                                                               propertyChanging: Handle_OnIsHelpAlertChanged);
        /// <summary>
        /// Has no callback, so setting it stores the flag and changes nothing on screen by itself.
        /// </summary>
        public static readonly BindableProperty IsHelpAlertCanceledProperty = BindableProperty.Create (nameof (IsHelpAlertCanceled),
                                                                                                       typeof (bool),
                                                                                                       typeof (MessageBubble),
                                                                                                       false);
        /// <summary>
        /// Drives a span-per-chunk rendering of the body, where a null chunk marks a part that
        /// could not be shown.
        /// </summary>
        public static readonly BindableProperty MessageChunksProperty = BindableProperty.Create (nameof (MessageChunks),
                                                                                                 typeof (List<string>),
                                                                                                 typeof (MessageBubble),
                                                                                                 null,
                                                                                                 propertyChanging: Handle_OnMessageChunksChanged);
        public static readonly BindableProperty HorizontalCenterAlignProperty = BindableProperty.Create (nameof (HorizontalCenterAlign),
                                                                                                         typeof (bool),
                                                                                                         typeof (MessageBubble),
                                                                                                         false,
                                                                                                         propertyChanging: Handle_OnHorizontalCenterAlignChanged);
        /// <summary>
        /// Uses propertyChanged rather than propertyChanging because UpdateErrorState reads
        /// ShowErrorState and ErrorStateMessage back from the object and needs the new values
        /// already stored.
        /// </summary>
        public static readonly BindableProperty ShowErrorStateProperty = BindableProperty.Create (nameof (ShowErrorState),
                                                                                                  typeof (bool),
                                                                                                  typeof (MessageBubble),
                                                                                                  false,
                                                                                                  propertyChanged: Handle_OnShowErrorStateChanged);
        public static readonly BindableProperty ErrorStateMessageProperty = BindableProperty.Create (nameof (ErrorStateMessage),
                                                                                                     typeof (string),
                                                                                                     typeof (MessageBubble),
                                                                                                     string.Empty,
                                                                                                     propertyChanged: Handle_OnErrorStateMessageChanged);

        /// <summary>
        /// Used to format the timestamp as a short time; being readonly and set once, a bubble
        /// keeps the culture it was created with even if the app language changes later.
        /// </summary>
        readonly CultureInfo culture;

        public MessageBubble ()
        {
            // Resolved before InitializeComponent builds the child views the callbacks write into.
            culture = AppIoC.Resolve<ILocalizationService> ().GetCurrentCultureInfo ();
            InitializeComponent ();
        }

        public string Message
        {
            get { return (string)GetValue (MessageProperty); }
            set 
            {
                // Bindings call SetValue directly and skip this setter, which is why every view
                // update lives in the static callbacks; the wrapper only avoids redundant sets and
                // raises OnPropertyChanged itself.
                if (string.Equals (Message, value))
                    return;

                SetValue (MessageProperty, value);
                OnPropertyChanged (nameof (Message)); 
            }
        }

        public string Sender
        {
            get { return (string)GetValue (SenderProperty); }
            set 
            {
                if (string.Equals (Sender, value))
                    return;

                SetValue (SenderProperty, value);
                OnPropertyChanged (nameof (Sender)); 
            }
        }

        public DateTime? Timestamp
        {
            get { return (DateTime?)GetValue (TimestampProperty); }
            set 
            {
                // Nullable.Equals treats two nulls as equal and otherwise compares the DateTime
                // values, so re-setting the same time does nothing.
                if (Nullable.Equals (Timestamp, value))
                    return;

                SetValue (TimestampProperty, value);
                OnPropertyChanged (nameof (Timestamp)); 
            }
        }

        public Color MessageColor
        {
            get { return (Color)GetValue (MessageColorProperty); }
            set
            {
                if (MessageColor == value)
                    return;
                
                SetValue (MessageColorProperty, value);
                OnPropertyChanged (nameof (MessageColor));
            }
        }

        public bool RightAligned
        {
            get { return (bool)GetValue (RightAlignedProperty); }
            set 
            {
                if (RightAligned == value)
                    return;
                
                SetValue (RightAlignedProperty, value);
                OnPropertyChanged (nameof (RightAligned));
            }
        }

        public bool ShowSenderInfo 
        {
            get { return (bool)GetValue (ShowSenderInfoProperty); }
            set 
            {
                if (ShowSenderInfo == value)
                    return;

                SetValue (ShowSenderInfoProperty, value);
                OnPropertyChanged (nameof (ShowSenderInfo));
            }
        }

        public bool IsHelpAlert
        {
            get { return (bool)GetValue (IsHelpAlertProperty); }
            set
            {
                if (IsHelpAlert == value)
                    return;

                SetValue (IsHelpAlertProperty, value);
                OnPropertyChanged (nameof (IsHelpAlert));
            }
        }

        public bool IsHelpAlertCanceled
        {
            get { return (bool)GetValue (IsHelpAlertCanceledProperty); }
            set
            {
                if (IsHelpAlertCanceled == value)
                    return;

                SetValue (IsHelpAlertCanceledProperty, value);
                OnPropertyChanged (nameof (IsHelpAlertCanceled));
            }
        }

        public List<string> MessageChunks
        {
            get { return (List<string>)GetValue (MessageChunksProperty); }
            set
            {
                // For lists this compares references, so mutating the current list and assigning
                // it back is skipped; a new list instance is needed to rebuild the spans.
                if (Equals (MessageChunks, value))
                    return;

                SetValue (MessageChunksProperty, value);
                OnPropertyChanged (nameof (MessageChunks));
            }
        }

        public bool HorizontalCenterAlign
        {
            get { return (bool)GetValue (HorizontalCenterAlignProperty); }
            set
            {
                if (HorizontalCenterAlign == value)
                    return;

                SetValue (HorizontalCenterAlignProperty, value);
                OnPropertyChanged (nameof (HorizontalCenterAlign));
            }
        }

        public bool ShowErrorState 
        {
            get { return (bool)GetValue (ShowErrorStateProperty); }
            set 
            {
                if (ShowErrorState == value)
                    return;

                SetValue (ShowErrorStateProperty, value);
                OnPropertyChanged (nameof (ShowErrorState));
            }
        }

        public string ErrorStateMessage
        {
            get { return (string)GetValue (ErrorStateMessageProperty); }
            set
            {
                if (string.Equals (ErrorStateMessage, value))
                    return;

                SetValue (ErrorStateMessageProperty, value);
                OnPropertyChanged (nameof (ErrorStateMessage));
            }
        }

        private static void Handle_OnShowErrorStateChanged (BindableObject bindable, object oldValue, object newValue)
        {
            ((MessageBubble)bindable).UpdateErrorState ();
        }

        private static void Handle_OnErrorStateMessageChanged (BindableObject bindable, object oldValue, object newValue)
        {
            ((MessageBubble)bindable).UpdateErrorState ();
        }

        private static void Handle_OnMessageChanged (BindableObject bindable, object oldValue, object newValue)
        {
            var control = (MessageBubble)bindable;
            // A null value is ignored and the label keeps its previous text.
            var text = newValue as string;
            if (text != null)
            {
                control.messageLabel.Text = text;
            }
        }

        private static void Handle_OnSenderChanged (BindableObject bindable, object oldValue, object newValue)
        {
            var control = (MessageBubble)bindable;
            var text = newValue as string;
            if (text != null)
            {
                // Span 0 of the details label holds the sender name; UpdateErrorState also writes
                // span 0 and span 1, so the XAML must provide at least three spans.
                control.messageDetailsLabel.FormattedText.Spans[0].Text = text;
            }
        }

        private static void Handle_OnTimestampChanged (BindableObject bindable, object oldValue, object newValue)
        {
            var control = (MessageBubble)bindable;
            // A DateTime? that has a value is boxed as a plain DateTime, so this test passes; a
            // null Timestamp arrives as null and takes the else branch.
            if (newValue is DateTime)
            {
                var cast = (DateTime)newValue;
                // ToLocalTime treats an Unspecified kind as UTC. Example: 13:05 UTC on a device at
                // UTC+1 becomes 14:05 and prints as "14:05" or "2:05 PM" depending on the
                // culture's short-time pattern.
                control.messageDetailsLabel.FormattedText.Spans[2].Text = cast.ToLocalTime ().ToString ("t", control.culture);
            }
            else
            {
                control.messageDetailsLabel.FormattedText.Spans[2].Text = string.Empty;
            }
        }

        private static void Handle_OnMessageColorChanged (BindableObject bindable, object oldValue, object newValue)
        {
            var control = (MessageBubble)bindable;
            if (newValue is Color)
            {
                var cast = (Color)newValue;
                control.UpdateMessageColor (cast);
            }
        }

        private static void Handle_OnRightAlignedChanged (BindableObject bindable, object oldValue, object newValue)
        {
            var control = (MessageBubble)bindable;
            if (newValue is bool)
            {
                var cast = (bool)newValue;
                // RowReverse places the bubble's children in reverse order so the tail sits on the
                // other side; the details and partial-error labels are aligned to match.
                control.messageLayout.Direction = cast ? FlexDirection.RowReverse : FlexDirection.Row;
                control.messageDetailsLabel.HorizontalTextAlignment = cast ? TextAlignment.End : TextAlignment.Start;
                control.partialErrorMessage.HorizontalTextAlignment = cast ? TextAlignment.End : TextAlignment.Start;

                // Because this runs before the store, control.RightAligned still holds the old
                // value. true mirrors the tail; false after true animates it back and restores the
                // right-hand overlap; false after false leaves the tail untouched.
                if (cast)
                {
                    control.messageTail.RotateYTo (180);
                    // The negative margin pulls the tail 10 units into the bubble on the side it
                    // now faces.
                    control.messageTail.Margin = new Thickness (-10, 0, 0, 0);
                }
                else if (control.RightAligned)
                {
                    control.messageTail.RotateYTo (0);
                    control.messageTail.Margin = new Thickness (0, 0, -10, 0);
                }
            }
        }

        private static void Handle_OnHorizontalCenterAlignChanged (BindableObject bindable, object oldValue, object newValue)
        {
            var control = (MessageBubble)bindable;
            if (newValue is bool)
            {
                var cast = (bool)newValue;
                // Center groups the flex children in the middle of the row; false falls back to
                // Start, not to any earlier setting.
                control.messageLayout.JustifyContent = cast ? FlexJustify.Center : FlexJustify.Start;
            }
        }

        private static void Handle_OnShowSenderInfoChanged (BindableObject bindable, object oldValue, object newValue)
        {
            var control = (MessageBubble)bindable;
            if (newValue is bool)
            {
                var cast = (bool)newValue;
                control.messageDetailsLabel.IsVisible = cast;
                var prevMargin = control.Margin;
                // Only the bottom margin changes, and hiding pulls the next bubble closer.
                // Example: a margin of (4, 0, 4, 8) becomes (4, 0, 4, -12) when sender info is
                // hidden, and bottom 8 again when shown.
                control.Margin = new Thickness (prevMargin.Left, prevMargin.Top, prevMargin.Right, !cast ? -12 : 8);
            }
        }

        private static void Handle_OnIsHelpAlertChanged (BindableObject bindable, object oldValue, object newValue)
        {
            var control = (MessageBubble)bindable;
            if (newValue is bool)
            {
                var cast = (bool)newValue;

                // Red applies only if the bubble is already right-aligned when this flag turns
                // true. Nothing re-checks later, so setting IsHelpAlert before RightAligned leaves
                // the normal color.
                if (cast && control.RightAligned)
                {
                    control.UpdateMessageColor (ColorPalette.EntityColor (EntityColor.Red));
                }
                else
                {
                    // Falls back to the remembered non-red color rather than MessageColor, undoing
                    // the red without touching the stored property.
                    control.UpdateMessageColor (control.originalColor);
                }
            }
        }

        private static void Handle_OnMessageChunksChanged (BindableObject bindable, object oldValue, object newValue)
        {
            var control = (MessageBubble)bindable;
            // A null list fails this test, so assigning null leaves the current spans and error
            // label as they are.
            if (newValue is List<string>)
            {
                var cast = (List<string>)newValue;

                var shouldShowErrorMessage = false;
                // Spans are cleared first so a new list replaces the body instead of appending to
                // it.
                control.messageLabel.FormattedText.Spans.Clear ();
                foreach (var chunk in cast)
                {
                    var newSpan = new Span { Text = chunk };

                    // Example: ["Hi ", null, "there"] yields three spans, the middle one " ? " on
                    // a lighter background, and turns the partial-error label on.
                    if (chunk == null)
                    {
                        newSpan.Text = " ? ";
                        // Uses MessageColor as it is now, lightened by 0.1 luminosity, so the
                        // placeholder stands out slightly from the bubble.
                        newSpan.BackgroundColor = control.MessageColor.AddLuminosity (.1);
                        shouldShowErrorMessage = true;
                    }
                    control.messageLabel.FormattedText.Spans.Add (newSpan);
                }
                // Visibility is recomputed on every assignment, so a list without null chunks
                // hides the error label again.
                control.partialErrorMessage.IsVisible = shouldShowErrorMessage;
                control.partialErrorMessage.HorizontalTextAlignment = control.RightAligned ? TextAlignment.End : TextAlignment.Start;
            }
        }

        /// <summary>
        /// Colors the frame and the tail rectangle together so the two shapes read as one bubble,
        /// then picks a text color for the body.
        /// </summary>
        private void UpdateMessageColor (Color colorValue)
        {
            // The red help-alert color is never remembered, so clearing the alert restores the
            // pre-alert color. Any other value, including the gray error color, replaces
            // originalColor.
            if (colorValue != ColorPalette.EntityColor (EntityColor.Red))
                originalColor = colorValue;

            messageFrame.BackgroundColor = colorValue;
            messageTailRectangle.Fill = colorValue;
            // Gold is the only background that gets a fixed text color from a hex literal; every
            // other color gets white text.
            if (colorValue == ColorPalette.EntityColor (EntityColor.Gold))
                messageLabel.TextColor = Color.FromHex ("#FF4E3904");
            else
                messageLabel.TextColor = Color.White;

            // Re-tints spans in the details label whose text is the " ? " placeholder to the new
            // color lightened by 0.1 luminosity.
            messageDetailsLabel.FormattedText.Spans.Where (a => a.Text == " ? ").ForEach (part =>
            {
                part.BackgroundColor = colorValue.AddLuminosity (.1);
            });
        }

        private void UpdateErrorState ()
        {
            // Error mode replaces the whole details line with the error message and grays the
            // bubble; leaving it rebuilds sender, separator and time from stored values.
            if (ShowErrorState)
            {
                // Time and separator are nulled so only span 0, the error message, remains
                // visible.
                messageDetailsLabel.FormattedText.Spans[2].Text = null;
                messageDetailsLabel.FormattedText.Spans[1].Text = null;
                messageDetailsLabel.FormattedText.Spans[0].Text = ErrorStateMessage;
                UpdateMessageColor (ColorPalette.EntityColor (EntityColor.Gray));
            } 
            else
            {
                // With no timestamp, span 2 is left as it is rather than cleared here.
                if (Timestamp.HasValue)
                    messageDetailsLabel.FormattedText.Spans[2].Text = Timestamp.Value.ToLocalTime ().ToString ("t", culture);
                
                // The separator is a line break, so sender and time sit on separate lines.
                messageDetailsLabel.FormattedText.Spans[1].Text = Environment.NewLine;
                messageDetailsLabel.FormattedText.Spans[0].Text = Sender;
                // Reapplies MessageColor, not originalColor, so a help-alert red is not restored
                // by leaving error mode.
                UpdateMessageColor (MessageColor);
            }
        }
    }
}
