/*
 * Applies the app's shared Material button styling on Android. On attach, it posts the work
 * through a thread helper resolved from the IoC container, so all of the setup runs later, not
 * inside OnAttached. That work sets the text case and letter spacing, the ripple, the enabled and
 * disabled colours, the elevation and type-specific padding. It then subscribes to layout changes,
 * for Material buttons only, and to property changes on the element. The layout handler
 * recalculates padding for specific button types, and the property handler keeps the elevation in
 * sync with ButtonPrimary.Elevation.
 */
using System;
using System.ComponentModel;
using Android.App;
using Android.Content.Res;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using Google.Android.Material.Button;
using DalleVik.Portable;
using DalleVik.Portable.Controls.Buttons;
using DalleVik.Portable.Extensions;
using DalleVik.Droid.Effects;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using View = Android.Views.View;
using Application = Android.App.Application;
using Button = Xamarin.Forms.Button;

[assembly: Xamarin.Forms.ExportEffect(typeof(DalleVik.Droid.Effects.ButtonUITweaksEffect), "ButtonUITweaksEffect")]

namespace DalleVik.Droid.Effects
{
    public class ButtonUITweaksEffect : PlatformEffect
    {
        /// <summary>
        /// These are dp values for TopImageButtonSecondary. The ideal height that the vertical
        /// padding centres against is 68 dp, plus an 8 dp baseline on each side.
        /// </summary>
        private const int TopImageButtonSecondaryIdealHeight = 68;
        private const int TopImageButtonSecondaryBaselinePadding = 8;
        /// <summary>
        /// Resolved once per effect instance in the constructor and used to defer the attach work.
        /// </summary>
        private readonly IThreadInvocationHelper threadHelper;

        public ButtonUITweaksEffect()
        {
            threadHelper = AppIoC.Resolve<IThreadInvocationHelper>();
        }

        protected override void OnAttached()
        {
            threadHelper.BeginInvoke(() =>
            {
                if (Control is MaterialButton button)
                {
                    button.SetAllCaps(false);
                    button.LetterSpacing = 0f;

                    // A single empty state set matches every state, so the ripple is always light
                    // gray.
                    ColorStateList ripple = new ColorStateList(new[] { new int[] { } }, new[] { (int)global::Android.Graphics.Color.LightGray });
                    button.RippleColor = ripple;

                    // The first matching state set wins. An enabled button uses the element's
                    // TextColor, and a disabled one uses ButtonDisabled. The colours are read once
                    // here, so later TextColor changes are not reflected.
                    ColorStateList textStates = new ColorStateList(new[] { new[] { global::Android.Resource.Attribute.StateEnabled }, new[] { -global::Android.Resource.Attribute.StateEnabled } },
                        new[] { (int)(Element as Button).TextColor.ToAndroid(), (int)ColorPalette.ButtonDisabled.ToAndroid() });
                    button.SetTextColor(textStates);


                    // A disabled ClearButtonOverlay gets its own disabled background. Every other
                    // button falls back to white when disabled.
                    var disabledColor = (Element as DalleVik.Portable.Controls.Buttons.ClearButtonOverlay) != null ? ColorPalette.ClearButtonDisabled : ColorPalette.White;
                    ColorStateList tint = new ColorStateList(new[] { new[] { global::Android.Resource.Attribute.StateEnabled }, new[] { -global::Android.Resource.Attribute.StateEnabled } },
                        new[] { (int)((Element as Button).BackgroundColor).ToAndroid(), (int)disabledColor.ToAndroid() });
                    button.BackgroundTintList = tint;

                    if (Element is ButtonPrimary primary)
                    {
                        SetElevation(button, primary.Elevation);
                    }

                    if (Element is TopImageButtonSecondary)
                    {
                        float density = Application.Context.Resources.DisplayMetrics.Density;
                        int padding = (int)(12.0f * density);
                        button.SetPadding(padding, button.PaddingTop, padding, button.PaddingBottom);
                    }

                    // for icons on the side, apply no padding above and under icons
                    if (Element is SideImageButtonSecondary || Element is SideImageToggleButtonSecondary)
                    {
                        button.SetPadding(button.PaddingLeft, 0, button.PaddingRight, 0);
                    }

                    // LayoutChange is hooked only for Material buttons, but PropertyChanged below
                    // is hooked for every element.
                    Control.LayoutChange += ButtonLayoutChangeHandler;
                }

                Element.PropertyChanged += ButtonPropertyChangedHandler;
            });
        }

        protected override void OnDetached()
        {
            Element.PropertyChanged -= ButtonPropertyChangedHandler;
            Control.LayoutChange -= ButtonLayoutChangeHandler;
        }

        private void ButtonPropertyChangedHandler(object sender, PropertyChangedEventArgs args)
        {
            // Only changes to the Elevation property are handled. Every other property change is
            // ignored.
            if (args.PropertyName == ButtonPrimary.ElevationProperty.PropertyName)
            {
                if (Control is MaterialButton button)
                {
                    if (Element is ButtonPrimary primary)
                    {
                        SetElevation(button, primary.Elevation);
                    }
                }
            }
        }

        private void ButtonLayoutChangeHandler(object sender, View.LayoutChangeEventArgs args)
        {
            if (args.Bottom - args.Top <= 0)
            {
                return;
            }

            // Both the native and the Forms types must match, because the padding rules below
            // depend on the Forms button subtype.
            if (!(Control is MaterialButton button) || !(Element is Button formsButton))
            {
                return;
            }

            // The compound drawables (the button images) get a tint list whose only listed state
            // is disabled, mapped to ButtonDisabled and drawn with SrcAtop over the icon.
            ColorStateList tintList = new ColorStateList(new[] { new[] { -global::Android.Resource.Attribute.StateEnabled } }, new[] { (int)ColorPalette.ButtonDisabled.ToAndroid() });
            button.CompoundDrawableTintList = tintList;
            button.CompoundDrawableTintMode = PorterDuff.Mode.SrcAtop;

            if (formsButton is EntityActionButton actionButton)
            {
                if (!string.IsNullOrEmpty(actionButton.Text))
                {
                    // When in left image and right text button type, let Android handle image padding and spacing, but ignore padding for horizontal text centering
                    // this would normally break left aligned text, but because we "LayoutChange" is always called, left aligned text will always show fine
                    button.SetPadding(0, button.PaddingTop, 0, button.PaddingBottom);
                }
            }
            else if (formsButton is EntityActionToggleButton actionToggleButton)
            {
                // The padding is removed only when the toggle button has both text and an image. A
                // text-only or image-only toggle keeps its padding.
                if (!string.IsNullOrEmpty(actionToggleButton.Text) && actionToggleButton.ImageSource != null)
                {
                    button.SetPadding(0, 0, 0, 0);
                }
            }
            else if (formsButton is TopImageButtonSecondary)
            {
                float density = Application.Context.Resources.DisplayMetrics.Density;
                int padding = (int)(TopImageButtonSecondaryBaselinePadding * density);
                float idealHeight = TopImageButtonSecondaryIdealHeight * density;

                // This uses the same centring formula as the explore-page effect, but against 68
                // dp. For example, at density 3 with a height of 240 px, the ideal height is 204,
                // so each side gets 18 extra. With one line, there is no multiline deduction, so
                // the padding is 24 + 18 = 42 px.
                var remainingAdditionalHeight = args.Bottom - args.Top - idealHeight;
                int additionalMultilinePadding = button.LineCount * button.LineHeight - button.LineHeight;
                int resultPadding = ((int)(remainingAdditionalHeight / 2) - additionalMultilinePadding / 2);

                button.SetPadding(button.PaddingLeft, padding + resultPadding, button.PaddingRight, padding + resultPadding);
            }
        }

        /// <summary>
        /// Zero removes the StateListAnimator, so the button does not animate its elevation when
        /// pressed. Any other value is passed to SetElevation as pixels, without density scaling.
        /// </summary>
        private static void SetElevation(MaterialButton button, float elevation)
        {
            if (elevation == 0f)
            {
                button.StateListAnimator = null;
            }
            else
            {
                button.SetElevation(elevation);
            }
        }
    }
}
