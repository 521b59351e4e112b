/*
 * Converts speech to text, delivering the result string to a callback.
 */
using System;

namespace DalleVik.Portable
{
    public interface ISpeechToTextService
    {
        void SpeechToText(Action<string> callback);
    }
}
