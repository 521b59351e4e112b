using System.Linq;
using Xamarin.Forms;

namespace DalleVik.Portable.Effects
{
    public static class EffectExtensions
    {
        public static void AddEffect<T>(this Element element) where T : Effect, new()
        {
            if (!element.Effects.OfType<T>().Any())
                element.Effects.Add(new T());
        }

        public static void RemoveEffect<T>(this Element element) where T : Effect
        {
            foreach (var effect in element.Effects.OfType<T>().ToList())
                element.Effects.Remove(effect);
        }
    }
}
