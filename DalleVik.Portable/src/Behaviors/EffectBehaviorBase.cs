/*
 * A generic base that adds an effect of type TEffect to the attached element, or removes every
 * such effect, according to AttachEffect. Attaching, detaching and changes to AttachEffect all
 * route through UpdateAttachEffect or RemoveEffect. Subclasses supply the instance through
 * CreateEffect and can override how it is added or removed.
 */
using System.Linq;
using System.Runtime.CompilerServices;
using Xamarin.Forms;

namespace DalleVik.Portable.Behaviors
{
    public abstract class EffectBehaviorBase<TEffect, TElement> : BehaviorBase<TElement> where TEffect : Effect
where TElement : Element
    {
        /// <summary>
        /// Registered with Behavior as its declaring type. The default of true means the effect is
        /// added on attach.
        /// </summary>
        public static BindableProperty AttachEffectProperty =
            BindableProperty.Create(nameof(AttachEffect), typeof(bool), typeof(Behavior), true);

        public bool AttachEffect
        {
            get => (bool)GetValue(AttachEffectProperty);
            set => SetValue(AttachEffectProperty, value);
        }

        protected abstract TEffect CreateEffect();

        protected override void OnAttachedTo(TElement bindable)
        {
            base.OnAttachedTo(bindable);
            UpdateAttachEffect();
        }

        protected override void OnDetachingFrom(TElement bindable)
        {
            RemoveEffect();
            base.OnDetachingFrom(bindable);
        }

        /// <summary>
        /// A change to AttachEffect is applied at once. Before attachment, AddEffect and
        /// RemoveEffect return early because AssociatedObject is null.
        /// </summary>
        protected override void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);
            if (propertyName == AttachEffectProperty.PropertyName)
            {
                UpdateAttachEffect();
            }
        }

        protected virtual void AddEffect()
        {
            if (AssociatedObject == null)
            {
                return;
            }

            var effects = AssociatedObject.Effects.OfType<TEffect>();
            // Any TEffect already present, whoever added it, stops another from being added, so
            // CreateEffect runs only when there is none.
            if (effects?.Any() == true)
            {
                return;
            }

            AssociatedObject.Effects.Add(CreateEffect());
        }

        protected virtual void RemoveEffect()
        {
            if (AssociatedObject == null)
            {
                return;
            }

            var effects = AssociatedObject.Effects.OfType<TEffect>();
            if (effects?.Any() == true)
            {
                // ToList copies the matches first, because removing items while enumerating the
                // lazy OfType query over the same collection would change the collection
                // mid-iteration.
                foreach (var effect in effects.ToList())
                {
                    AssociatedObject.Effects.Remove(effect);
                }
            }
        }

        protected void UpdateAttachEffect()
        {
            if (AttachEffect)
            {
                AddEffect();
            }
            else
            {
                RemoveEffect();
            }
        }
    }
}
