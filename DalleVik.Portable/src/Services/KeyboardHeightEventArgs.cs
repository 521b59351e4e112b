/*
 * Event data carrying a keyboard height and an optional animation duration; with the one-argument
 * constructor, AnimationDuration stays at the double default of zero.
 */
using System;

namespace DalleVik.Portable.Services
{
    public class KeyboardHeightEventArgs : EventArgs
    {
        private double height;
        private double animationDuration;
        
        public KeyboardHeightEventArgs(double height)
        {
            this.height = height;
        }
        
        public KeyboardHeightEventArgs(double height, double animationDuration)
        {
            this.height = height;
            this.animationDuration = animationDuration;
        }

        public double Height => height;

        public double AnimationDuration => animationDuration;
    }
}
