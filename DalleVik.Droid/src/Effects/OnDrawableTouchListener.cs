using Android.Hardware.Camera2;
using Android.Text;
using Android.Views;
using Android.Widget;
using System;
using Xamarin.Forms.Platform.Android;

namespace DalleVik.Droid.Effects
{
    public class OnDrawableTouchListener : Java.Lang.Object, View.IOnTouchListener
    {
        public bool OnTouch(View v, MotionEvent e)
        {
            // Only finger-up on an EditText is handled; any other event passes through with false.
            if (v is EditText && e.Action == MotionEventActions.Up)
            {
                var editText = (EditText)v;
                if (editText.Text != null)
                    editText.SetCompoundDrawablesRelativeWithIntrinsicBounds(0, 0, Resource.Drawable.icon_remove_white_small, 0);

                if (editText.GetCompoundDrawables()[2] != null)
                {
                    // The touch X and the width are both relative to the field itself, so this
                    // hit test does not depend on where the field sits on the screen.
                    if (e.GetX() >= (editText.Width - editText.GetCompoundDrawables()[2].Bounds.Width()))
                    {
                        editText.Text = string.Empty;
                        // Returning true consumes the tap so the field does not also move its
                        // cursor.
                        return true;
                    }
                }
            }

            return false;
        }
    }
}
