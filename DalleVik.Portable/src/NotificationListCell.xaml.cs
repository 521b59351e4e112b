/*
 * Builds a list cell for one notification: a word-wrapped body label above a date label inside a
 * padded inner stack, with a BorderLine below it in the outer stack. Bindable properties carry the
 * body text, the date text and an optional NotificationStatus. The text callbacks copy their
 * values into the labels, and a status that is not null restyles the body.
 */
using Xamarin.Forms;

namespace DalleVik.Portable
{
    public class NotificationListCell : ViewCell
    {
        /// <summary>
        /// The callback casts straight to this cell type and writes Body.Text. The label already
        /// exists, because the constructor creates it.
        /// </summary>
        private static BindableProperty bodyTextProperty = BindableProperty.Create(
            "Text",
            typeof(string),
            typeof(NotificationListCell),
            string.Empty,
            propertyChanged: (bindable, oldValue, newValue)
                => ((NotificationListCell)bindable).Body.Text = (string)newValue
        );

        private static BindableProperty dateTimeProperty = BindableProperty.Create(
            "Text",
            typeof(string),
            typeof(NotificationListCell),
            string.Empty,
            propertyChanged: (bindable, oldValue, newValue)
                => ((NotificationListCell)bindable).Date.Text = (string)newValue
        );

        /// <summary>
        /// The default of null leaves the labels with their own font and color. Inside the callback
        /// the stored value already equals newValue, so the Status setter it calls returns at its
        /// equality check. Only the branch for a value that is not null has an effect, and a later
        /// null leaves the last styling in place.
        /// </summary>
        private static BindableProperty statusProperty = BindableProperty.Create(
           "Status",
           typeof(NotificationStatus?),
           typeof(NotificationListCell),
           null,
           propertyChanged: (bindable, oldValue, newValue) =>
           {
               ((NotificationListCell)bindable).Status = (NotificationStatus?)newValue;
               if (newValue != null)
               {
                   ((NotificationListCell)bindable).SetNotificationFontStyle((NotificationStatus)newValue);
               }
           }
       );

        Label body;
        Label date;

        public NotificationListCell()
        {
            // The outer stack has zero spacing, so the border line sits directly under the padded
            // content.
            var outerStackLayout = new StackLayout
            {
                BackgroundColor = ColorPalette.White,
                Margin = 0,
                Spacing = 0,
                Padding = 0
            };

            // 15 units of padding on every side, and 10 units between the body and the date.
            var innerStackLayout = new StackLayout
            {
                BackgroundColor = ColorPalette.White,
                Margin = 0,
                Spacing = 10,
                Padding = new Thickness(15),
            };

            Body = new Label
            {
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.StartAndExpand,
                LineBreakMode = LineBreakMode.WordWrap,
                Margin = 0,
                FontFamily = CustomFontFamily.None
            };
            innerStackLayout.Children.Add(Body);

            Date = new Label
            {
                TextColor = ColorPalette.GrayDividerLine,
                Margin = 0
            };

            innerStackLayout.Children.Add(Date);

            var myBorderLine = new BorderLine();

            outerStackLayout.Children.Add(innerStackLayout);
            outerStackLayout.Children.Add(myBorderLine);

            View = outerStackLayout;
        }

        public static BindableProperty BodyTextProperty
        {
            get { return bodyTextProperty; }
        }

        public static BindableProperty DateTimeProperty
        {
            get { return dateTimeProperty; }
        }

        public static BindableProperty StatusProperty
        {
            get { return statusProperty; }
        }

        public Label Body
        {
            get { return body; }
            set
            {
                if (Equals(body, value))
                {
                    return;
                }

                body = value;
                OnPropertyChanged();
            }
        }

        public Label Date
        {
            get { return date; }
            set
            {
                if (Equals(date, value))
                {
                    return;
                }

                date = value;
                OnPropertyChanged();
            }
        }

        public NotificationStatus? Status
        {
            get { return (NotificationStatus?)GetValue(StatusProperty); }
            set
            {
                // Equals(object, object) boxes both nullable values, so two nulls or two equal
                // statuses count as equal and nothing is set.
                if (Equals(Status, value))
                {
                    return;
                }

                SetValue(StatusProperty, value);
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Every status that is not null gets a bold body at TitleText size and a date at BodyText
        /// size. Only the body color depends on the status: New gives black, and any other value
        /// gives gray.
        /// </summary>
        void SetNotificationFontStyle(NotificationStatus status)
        {
            Body.TextColor = status == NotificationStatus.New ? ColorPalette.Black : ColorPalette.Gray;
            Body.FontSize = FontHelper.TitleText;
            Body.FontAttributes = FontAttributes.Bold;
            Date.FontSize = FontHelper.BodyText;
        }
    }
}
