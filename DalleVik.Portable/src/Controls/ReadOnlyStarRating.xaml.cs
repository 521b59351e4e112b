/*
 * Shows a rating as five star images that cannot be edited from the control. Setting Rating or
 * UseSkuColors through the bindable properties runs a static change handler, which casts the
 * bindable object back to this control and redraws the stars. A rating change rebuilds every star
 * from the number. A color change only swaps each star's current picture between the gold and
 * sku-colored file names, keeping its full, half or empty state.
 */
using System;
using System.Diagnostics;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DalleVik.Portable.Controls
{
    public partial class ReadOnlyStarRating : StackLayout
    {
        /// <summary>
        /// Image file names: full and half stars come in a gold set and a sku-colored set, while
        /// both sets share the empty star.
        /// </summary>
        const string EmptyStar = "IconStarEmpty.png";
        const string FullStarGold = "IconStarFullGold.png";
        const string HalfStarGold = "IconStarHalfGold.png";
        const string FullStarSkuColor = "IconStarFull.png";
        const string HalfStarSkuColor = "IconStarHalf.png";

        #region Rating Property

        /// <summary>
        /// The default of 0.0 shows five empty stars, and the change handler runs whenever the
        /// stored value changes.
        /// </summary>
        public static readonly BindableProperty RatingProperty =
            BindableProperty.Create("Rating", typeof(double), typeof(ReadOnlyStarRating), 0.0, BindingMode.TwoWay, null, RatingPropertyChangedHandler);

        public double Rating
        {
            get { return (double)GetValue(RatingProperty); }
            set
            {
                // Skips SetValue and the extra change notification when the new value equals the
                // current one.
                if (Rating != value)
                {
                    SetValue(RatingProperty, value);
                    OnPropertyChanged("Rating");
                }
            }
        }

        #endregion

        #region UseSkuColors Property

        public static readonly BindableProperty UseSkuColorsProperty =
            BindableProperty.Create("UseSkuColors", typeof(bool), typeof(ReadOnlyStarRating), false, BindingMode.TwoWay, null, SkuColorPropertyChangedHandler);

        public bool UseSkuColors
        {
            get { return (bool)GetValue(UseSkuColorsProperty); }
            set
            {
                if (UseSkuColors != value)
                {
                    SetValue(UseSkuColorsProperty, value);
                    OnPropertyChanged("UseSkuColors");
                }
            }
        }

        #endregion

        public ReadOnlyStarRating()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Converts each star by its present file name rather than re-reading Rating, so the full,
        /// half and empty pattern drawn by ApplyRating survives a palette switch.
        /// </summary>
        private void ApplySkuColor(bool isSkuColored)
        {
            if (isSkuColored)
            {
                star1.Source = EvaluateSkuColorResource(star1.Source.ToString());
                star2.Source = EvaluateSkuColorResource(star2.Source.ToString());
                star3.Source = EvaluateSkuColorResource(star3.Source.ToString());
                star4.Source = EvaluateSkuColorResource(star4.Source.ToString());
                star5.Source = EvaluateSkuColorResource(star5.Source.ToString());
            }
            else
            {
                star1.Source = EvaluateGoldColorResource(star1.Source.ToString());
                star2.Source = EvaluateGoldColorResource(star2.Source.ToString());
                star3.Source = EvaluateGoldColorResource(star3.Source.ToString());
                star4.Source = EvaluateGoldColorResource(star4.Source.ToString());
                star5.Source = EvaluateGoldColorResource(star5.Source.ToString());
            }
        }

        /// <summary>
        /// Star i (counting from 0) is full when rating ≥ i+1, half when rating ≥ i+0.5, and empty
        /// otherwise. For 3.5, stars 1 to 3 are full, star 4 is half (3.5 ≥ 3.5) and star 5 is
        /// empty. Below 0.5 every star is empty, and 5 or more fills all five.
        /// </summary>
        private void ApplyRating(double rating)
        {
            var stars = new[] { star1, star2, star3, star4, star5 };
            for (var i = 0; i < stars.Length; i++)
            {
                stars[i].Source = rating >= i + 1 ? (UseSkuColors ? FullStarSkuColor : FullStarGold)
                    : rating >= i + 0.5 ? (UseSkuColors ? HalfStarSkuColor : HalfStarGold)
                    : EmptyStar;
            }
        }

        private static void RatingPropertyChangedHandler(BindableObject bindable, object oldValue, object newValue)
        {
            try
            {
                // Any exception here, such as a failed cast, is caught and only written to debug
                // output, so it does not escape from the property change.
                var starRating = (ReadOnlyStarRating)bindable;
                var rating = (double)newValue;

                starRating.ApplyRating(rating);
            }
            catch (Exception ex)
            {
                Debug.WriteLine($"Failed to step Ride Rating - {ex.Message}");
            }
        }

        private static void SkuColorPropertyChangedHandler(BindableObject bindable, object oldValue, object newValue)
        {
            try
            {
                var starRating = (ReadOnlyStarRating)bindable;
                var skuColors = (bool)newValue;

                starRating.ApplySkuColor(skuColors);
            }
            catch (Exception ex)
            {
                Debug.WriteLine($"Failed to step Ride Rating - {ex.Message}");
            }
        }

        /// <summary>
        /// Matches by substring of the source's text, testing full before half. Anything that
        /// matches neither, including the empty star, maps to EmptyStar.
        /// </summary>
        private string EvaluateSkuColorResource(string source)
        {
            if (source.Contains(FullStarGold) || source.Contains(FullStarSkuColor))
            {
                return FullStarSkuColor;
            }
            else if (source.Contains(HalfStarGold) || source.Contains(HalfStarSkuColor))
            {
                return HalfStarSkuColor;
            }
            return EmptyStar;
        }

        /// <summary>
        /// Same matching as EvaluateSkuColorResource, but it returns the gold file names.
        /// </summary>
        private string EvaluateGoldColorResource(string source)
        {
            if (source.Contains(FullStarGold) || source.Contains(FullStarSkuColor))
            {
                return FullStarGold;
            }
            else if (source.Contains(HalfStarGold) || source.Contains(HalfStarSkuColor))
            {
                return HalfStarGold;
            }
            return EmptyStar;
        }
    }
}
