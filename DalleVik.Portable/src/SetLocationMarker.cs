/*
 * Map marker view built as a one-cell Grid that stacks a large marker image, a small annotation
 * image and a centred text label in the same cell. Callers pick a marker type through
 * SetImageAndShow or SetImageTextAndShow, which swaps image sources and sizes, moves the
 * annotation back to its start offset, makes the marker visible and applies a vertical offset to
 * the whole marker. AnimateAnnotationImageDown then slides the annotation down, and
 * ResetAnnotationImage puts it back. The field previousMarkerImageSource remembers the last marker
 * image, so an unchanged source is not reloaded, and UpdateLocationMarkerColor only tints
 * control-point markers.
 */
using System.Threading.Tasks;
using DalleVik.Portable.Controls;
using DalleVik.Portable.Extensions;
using DalleVik.Portable.Models;
using Xamarin.Forms;
namespace DalleVik.Portable
{
    public class SetLocationMarker : Grid
    {
        public const int LargeImageSize = 50;
        public const int SmallImageSize = 20;
        /// <summary>
        /// Target offset for the annotation animation; from the default start of 5 the annotation
        /// travels 35 units down, and from the snow-condition start of 7 it travels 33.
        /// </summary>
        public const int TranslationYEnd = 40;

        public const string RidePlanningControlPointMarkerStroke = "DalleVik.Portable.Resources.RidePlanningControlPointMarkerStroke.png";
        public const string RidePlanningControlPointMarkerFill = "DalleVik.Portable.Resources.RidePlanningControlPointMarkerFill.png";

        Image setLocationMarkerImage;
        ColorableImage annotationImage;
        Label stopLabel;

        /// <summary>
        /// Last path or resource name given to the marker image. It is null until the first type is
        /// chosen, so that first choice always loads its image.
        /// </summary>
        string previousMarkerImageSource;

        /// <summary>
        /// Tint for the control-point fill image, kept so that choosing the control-point type
        /// again reuses the last colour set through UpdateLocationMarkerColor.
        /// </summary>
        Color previousMarkerPinColor = ColorPalette.PrimaryAppColor;
        public Color PreviousMarkerPinColor {
            get { return previousMarkerPinColor; }
            set {
                if (previousMarkerPinColor == value) {
                    return;
                }
                previousMarkerPinColor = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Start offset for the annotation image. Each type choice overwrites it: 7 for snow
        /// conditions, 0 for control points and 5 for the rest.
        /// </summary>
        int translationYStart = 5;
        public int TranslationYStart
		{
            get { return translationYStart; }
            set{
                if(translationYStart == value) {
                    return;
                }
                translationYStart = value;
                OnPropertyChanged();
            }
        }

        public SetLocationMarker()
        {
            setLocationMarkerImage = new Image { WidthRequest = LargeImageSize, HeightRequest = LargeImageSize };
            annotationImage = new ColorableImage
            {
                HeightRequest = SmallImageSize,
                WidthRequest = SmallImageSize,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Start,
                TranslationY = TranslationYStart
            };
            stopLabel = new Label
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                TextColor = Color.White,
                FontAttributes = FontAttributes.Bold,
                Margin = new Thickness(0, 0, 0, 4)
            };

            HorizontalOptions = LayoutOptions.Center;
            VerticalOptions = LayoutOptions.Center;
            Padding = 0;
            RowSpacing = 0;
            ColumnSpacing = 0;
            RowDefinitions = new RowDefinitionCollection {
                new RowDefinition { Height = new GridLength(1, GridUnitType.Star) }
            };
            ColumnDefinitions = new ColumnDefinitionCollection {
                new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }
            };

            // All three children share cell 0,0, so later ones draw on top: the label over the
            // annotation over the marker image.
            Children.Add(setLocationMarkerImage, 0, 0);
            Children.Add(annotationImage, 0, 0);
            Children.Add(stopLabel, 0, 0);
        }

        public async Task AnimateAnnotationImageDown()
        {
            // Animates to the absolute offset 40 over 500 ms with SinOut easing, and also sets the
            // X offset to 0.
            await annotationImage.TranslateTo(0, TranslationYEnd, length: 500, easing: Easing.SinOut);
        }

        public void Hide()
        {
            IsVisible = false;
        }

        public void ResetAnnotationImage()
        {
            annotationImage.TranslationY = TranslationYStart;
        }

        /// <summary>
        /// UpdateAnnotationImage must run before ResetAnnotationImage, because it sets the
        /// TranslationYStart that the reset reads; swapping them would start the annotation at the
        /// previous type's offset.
        /// </summary>
        public void SetImageAndShow(SetLocationMarkerType type)
        {
            UpdateAnnotationImage(type);
            ResetAnnotationImage();
            Show();
            TranslationY = 0;
        }

        public void SetImageAndShow(SetLocationMarkerType type, int translationY)
        {
            // Clears any text left by an earlier SetImageTextAndShow call.
            stopLabel.Text = null;
            SetImageAndShow(type);
            // Replaces the 0 that the inner call just set.
            TranslationY = translationY;
        }

        public void SetImageTextAndShow(SetLocationMarkerType type, string text, int translationY)
        {
            stopLabel.Text = text;
            SetImageAndShow(type);
            TranslationY = translationY;
        }

        public void Show()
        {
            IsVisible = true;
        }

        /// <summary>
        /// Does nothing unless the last marker image chosen was the control-point stroke.
        /// </summary>
        public void UpdateLocationMarkerColor(EntityColor entityColor) 
        {
            if (previousMarkerImageSource == RidePlanningControlPointMarkerStroke)
            {
                // Stores the colour so that a later control-point choice applies it again in
                // UpdateAnnotationImage.
                PreviousMarkerPinColor = Color.FromHex(entityColor.ToColorString());
                annotationImage.TintColor = Color.FromHex(entityColor.ToColorString());
            }
        }

        /// <summary>
        /// Sizes are reset first because the control-point branch enlarges both images to 43.
        /// Without the reset, any later type would keep those sizes.
        /// </summary>
        void UpdateAnnotationImage(SetLocationMarkerType type)
        {
            setLocationMarkerImage.WidthRequest = LargeImageSize;
            setLocationMarkerImage.HeightRequest = LargeImageSize;
            annotationImage.WidthRequest = SmallImageSize;
            annotationImage.HeightRequest = SmallImageSize;

            // The snow-condition types load their images with FromFile from platform files. The
            // other types use FromResource with embedded resource names.
            if (type == SetLocationMarkerType.ConditionMarkerUnknown)
            {
                SetLocationMarkerImageSourceAndTranslationForSnowConditions();
                annotationImage.Source = ImageSource.FromFile("IconEmptyCondition.png");
                return;
            }

            if (type == SetLocationMarkerType.ConditionMarkerGood)
            {
                SetLocationMarkerImageSourceAndTranslationForSnowConditions();
                annotationImage.Source = ImageSource.FromFile("IconGoodCondition.png");
                return;
            }

            if (type == SetLocationMarkerType.ConditionMarkerOkay)
            {
                SetLocationMarkerImageSourceAndTranslationForSnowConditions();
                annotationImage.Source = ImageSource.FromFile("IconOkayCondition.png");
                return;
            }

            if (type == SetLocationMarkerType.ConditionMarkerPoor)
            {
                SetLocationMarkerImageSourceAndTranslationForSnowConditions();
                annotationImage.Source = ImageSource.FromFile("IconPoorCondition.png");
                return;
            }

            if (type == SetLocationMarkerType.FeedbackMarker)
            {
                var setLocationMarkerImageSource = "DalleVik.Portable.Resources.SetWaypointMarker.png";
                SetLocationMarkerImageSourceAndTranslation(setLocationMarkerImageSource);
                annotationImage.Source = ImageSource.FromResource("DalleVik.Portable.Resources.FeedbackAnnotationMarker.png");
                return;
            }

            if (type == SetLocationMarkerType.RidePlanningControlPoint)
            {
                setLocationMarkerImage.WidthRequest = 43;
                setLocationMarkerImage.HeightRequest = 43;
                // Control points use a start offset of 0, so the fill image sits directly over the
                // stroke image.
                SetLocationMarkerImageSourceAndTranslation(RidePlanningControlPointMarkerStroke, 0);
                annotationImage.WidthRequest = 43;
                annotationImage.HeightRequest = 43;
                // The fill goes through ColorableImageSource so that TintColor can recolour it.
                annotationImage.ColorableImageSource = RidePlanningControlPointMarkerFill;
                annotationImage.TintColor = PreviousMarkerPinColor;
                return;
            }

            if (type == SetLocationMarkerType.Start)
            {
                var setLocationMarkerImageSource = "DalleVik.Portable.Resources.SetWaypointMarker.png";
                SetLocationMarkerImageSourceAndTranslation(setLocationMarkerImageSource);
                // Start shows only the waypoint marker and clears any annotation left from the
                // previous type.
                annotationImage.Source = null;
                return;
            }
            
            {
                // Any type not matched above falls through to the waypoint marker with the
                // waypoint annotation.
                var setLocationMarkerImageSource = "DalleVik.Portable.Resources.SetWaypointMarker.png";
                SetLocationMarkerImageSourceAndTranslation(setLocationMarkerImageSource);
                annotationImage.Source = ImageSource.FromResource("DalleVik.Portable.Resources.WaypointAnnotationMarker.png");
                return;
            }
        }

        void SetLocationMarkerImageSourceAndTranslationForSnowConditions()
        {
            var setLocationMarkerImageSource = $"SnowConditionsMarker.png";
            // Skips reassigning Source when the snow marker is already shown.
            if (previousMarkerImageSource != setLocationMarkerImageSource)
            {
                setLocationMarkerImage.Source = ImageSource.FromFile(setLocationMarkerImageSource);
            }
            previousMarkerImageSource = setLocationMarkerImageSource;
            TranslationYStart = 7;

        }



        /// <summary>
        /// The default of 5 matches the initial translationYStart.
        /// </summary>
        void SetLocationMarkerImageSourceAndTranslation(string resouceImageFilename, int translationYStart = 5)
        {
            if (previousMarkerImageSource != resouceImageFilename)
            {
                setLocationMarkerImage.Source = ImageSource.FromResource(resouceImageFilename);
            }
            previousMarkerImageSource = resouceImageFilename;
            TranslationYStart = translationYStart;
        }
    }
}
