/*
 * Extends the generic notification view model with a bindable Code string copied from the entity.
 * Initialization runs the base field copy first and then sets Code.
 */
using System;
using System.Threading.Tasks;
using LocalyticsXamarin.Forms;
using DalleVik.Portable.Models.Notifications.Abstractions;

namespace DalleVik.Portable.PageModels.Notifications.Abstractions
{
    public abstract class CodeNotificationViewModelBase<T> : NotificationViewModelBase<T> where T : CodeNotificationBase, new()
    {
        private string code;

        public string Code
        {
            get => code;
            set
            {
                // The ordinal comparison skips change notification when the new text is identical,
                // including when both values are null.
                if (String.Equals(code, value, StringComparison.Ordinal))
                {
                    return;
                }

                code = value;
                RaisePropertyChanged();
            }
        }

        protected CodeNotificationViewModelBase(ILocalyticsXamarinForms localyticsXamarinForms, INotificationService notificationService, T entity) : base(localyticsXamarinForms, notificationService, entity)
        {
        }

        public override async Task InitializeAsync()
        {
            await base.InitializeAsync();
            if (Entity != null)
            {
                // A null entity code becomes an empty string, so after initialization bindings
                // never see null here. If Entity itself is null, Code keeps its previous value,
                // which starts as null.
                Code = Entity.Code ?? String.Empty;
            }
        }
    }
}
