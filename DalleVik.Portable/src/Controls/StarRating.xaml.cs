/*
 * A five-star rating control in which each star image has a tap recognizer carrying its position,
 * and every tap runs one shared command. That command works out the new rating, redraws the stars
 * and reports the old and new values to the bound RatingChangedCommand. The two-way Rating
 * property redraws the stars through the same ApplyRating path when it is changed from outside.
 * Tapping the star that matches the current rating clears it to zero.
 */
using DalleVik.Portable.Models.Parameters;
using System;
using System.Windows.Input;
using Xamarin.Forms;

namespace DalleVik.Portable.Controls
{
    public partial class StarRating
    {
        private const string Unselected = "IconStarUnselectedLarge.png";
        private const string Selected = "IconStarSelectedLarge.png";

        /// <summary>
        /// Any change to this property, from a binding or from the setter, calls
        /// RatingPropertyChangedHandler, which redraws the stars.
        /// </summary>
        public static readonly BindableProperty RatingProperty =
            BindableProperty.Create(
                "Rating",
                typeof(int),
                typeof(StarRating),
                null,
                BindingMode.TwoWay,
                null,
                RatingPropertyChangedHandler);

        public static readonly BindableProperty RatingChangedCommandProperty =
            BindableProperty.Create(
                "RatingChangedCommand",
                typeof(ICommand),
                typeof(StarRating));

        public static readonly BindableProperty IsReadOnlyProperty =
            BindableProperty.Create(
                "IsReadOnly",
                typeof(bool),
                typeof(StarRating));

        public int Rating
        {
            get
            {
                return (int)GetValue(RatingProperty);
            }
            set
            {
                // This check ends the round trip that starts in ApplyRating. Setting Rating fires
                // the change handler, which calls ApplyRating and sets Rating again, and the
                // second set finds the value equal and stops.
                if (Rating != value)
                {
                    SetValue(RatingProperty, value);
                    OnPropertyChanged("StarTappedCommand");
                    OnPropertyChanged("Rating");
                }
            }
        }

        public ICommand RatingChangedCommand
        {
            get
            {
                return (ICommand)GetValue(RatingChangedCommandProperty);
            }
            set
            {
                if (!object.Equals(RatingChangedCommand, value))
                {
                    SetValue(RatingChangedCommandProperty, value);
                    OnPropertyChanged("StarTappedCommand");
                    OnPropertyChanged("RatingChangedCommand");
                }
            }
        }

        public bool IsReadOnly
        {
            get
            {
                return (bool)GetValue(IsReadOnlyProperty);
            }
            set
            {
                if (IsReadOnly != value)
                {
                    SetValue(IsReadOnlyProperty, value);
                    OnPropertyChanged("StarTappedCommand");
                    OnPropertyChanged("IsReadOnly");
                }
            }
        }

        private CommandEx starTappedCommand;
        /// <summary>
        /// The command is built on first access, which is in the constructor, and the same instance
        /// is shared by all five recognizers.
        /// </summary>
        private CommandEx StarTappedCommand
        {
            get
            {
                return starTappedCommand ?? (starTappedCommand = new CommandEx(
                    parameter =>
                    {
                        if (!IsReadOnly)
                        {
                            var tappedRating = (int)parameter;
                            var currentRating = Rating;
                            // With a rating of 3, tapping star 3 gives 0, so every star is
                            // unselected, while tapping star 4 gives 4.
                            if (tappedRating == currentRating)
                                tappedRating = 0;

                            ApplyRating(tappedRating);
                            // The arguments carry the rating before the tap and the new one, for
                            // example (3, 0) when the selected star is tapped again.
                            RatingChangedCommand?.Execute(new RatingChangedCommandArguments(currentRating, tappedRating));
                        }
                        else
                        {
                            // When read-only, the rating is left unchanged, but listeners still
                            // get a notification whose old and new values are equal.
                            RatingChangedCommand?.Execute(new RatingChangedCommandArguments(Rating, Rating));
                        }
                    },
                    "StarTappedCommand"));
            }
        }

        public StarRating()
        {
            // The star1 to star5 elements used below are assigned by InitializeComponent, so it
            // must run first.
            InitializeComponent();

            // Add tap gesture reconizers to every star.
            star1.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = StarTappedCommand,
                CommandParameter = 1
            });
            star2.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = StarTappedCommand,
                CommandParameter = 2
            });
            star3.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = StarTappedCommand,
                CommandParameter = 3
            });
            star4.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = StarTappedCommand,
                CommandParameter = 4
            });
            star5.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = StarTappedCommand,
                CommandParameter = 5
            });
        }

        /// <summary>
        /// This handler runs on the bound instance; its redraw goes through ApplyRating and ends at
        /// the Rating setter's equality check.
        /// </summary>
        private static void RatingPropertyChangedHandler(BindableObject bindable, object oldValue, object newValue)
        {
            var starRating = (StarRating)bindable;
            var rating = (int)newValue;
            starRating.ApplyRating(rating);
        }

        /// <summary>
        /// Star n shows as selected when the rating is at least n, so a rating of 0 shows all five
        /// as unselected.
        /// </summary>
        private void ApplyRating(int rating)
        {
            // Reset the star images.
            star1.Source = rating >= 1 ? Selected : Unselected;
            star2.Source = rating >= 2 ? Selected : Unselected;
            star3.Source = rating >= 3 ? Selected : Unselected;
            star4.Source = rating >= 4 ? Selected : Unselected;
            star5.Source = rating == 5 ? Selected : Unselected;

            // On a tap, this stores the rating and notifies bindings. When the call comes from the
            // change handler, the value already matches, so the setter does nothing.
            Rating = rating;
        }
    }
}
