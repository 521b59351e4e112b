/*
 * Reports keyboard show and hide events with the height, hides the keyboard, and starts or stops
 * listening.
 */
using System;

namespace DalleVik.Portable.Services
{
    public interface IKeyboardService
    {
        event EventHandler<KeyboardHeightEventArgs> KeyboardShowing;
        event EventHandler<KeyboardHeightEventArgs> KeyboardHiding;
        void HideKeyboard();
        void StartListening();
        void StopListening();
    }
}
