/*
 * Starts the platform speech recognizer through MainActivity's per-request-code result routing.
 * Only a successful result with a non-empty first phrase reaches the callback; a cancel, a failure
 * or empty text ends silently.
 */
using System;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Speech;
using DalleVik.Portable;

namespace DalleVik.Droid.LocalServices
{
    /// <summary>
    /// Asks the phone's speech recognizer for free-form text and hands its best result to the callback.
    /// </summary>
    public class DroidSpeechToTextService : ISpeechToTextService
    {
        /// <summary>
        /// MainActivity keeps the pending callback under this code, so a second call made before
        /// the first result arrives replaces the first callback.
        /// </summary>
        const int SpeechRequestCode = 4201;

        public void SpeechToText(Action<string> callback)
        {
            var intent = new Intent(RecognizerIntent.ActionRecognizeSpeech);
            intent.PutExtra(RecognizerIntent.ExtraLanguageModel, RecognizerIntent.LanguageModelFreeForm);
            MainActivity.Activity.StartActivity(intent, SpeechRequestCode, (requestCode, result, data) =>
            {
                var text = result == Result.Ok ? data?.GetStringArrayListExtra(RecognizerIntent.ExtraResults)?.FirstOrDefault() : null;
                if (!string.IsNullOrEmpty(text))
                    callback(text);
            });
        }
    }
}
