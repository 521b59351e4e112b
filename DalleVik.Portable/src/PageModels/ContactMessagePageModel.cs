/*
 * Edits the selection state of message templates received from the check-in contacts page, shows
 * the customer's full name and saves every template when done. Focus and UnFocus set IsSelected
 * across the templates, and DoneCommandAsync writes each one back through the template service
 * before returning. Alongside it sits a small holder type that pairs a collection item with its
 * model and an optional share.
 */
using DalleVik.Portable.Extensions;
using DalleVik.Portable.Models;
using DalleVik.Portable.Models.Customer;
using DalleVik.Portable.Services;
using DalleVik.Portable.Services.Customer;
using Splat;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;

namespace DalleVik.Portable.PageModels
{
    public class ContactMessagePageModel : PageModelBase
    {
        private readonly INavigationService navigationService;
        private readonly IMessageTemplateService messageTemplateService;
        private readonly ICustomerProfileServiceClient customerProfileServiceClient;

        private IEnumerable<MessageTemplate> messageTemplates;
        private string name;

        public ContactMessagePageModel(
            INavigationService navigationService, 
            IMessageTemplateService messageTemplateService, 
            ICustomerProfileServiceClient customerProfileServiceClient,
            IThreadInvocationHelper threadHelper)
        {
            this.navigationService = navigationService;
            this.messageTemplateService = messageTemplateService;
            this.customerProfileServiceClient = customerProfileServiceClient;
        }

        #region properties
        public IEnumerable<MessageTemplate> MessageTemplates
        {
            get => messageTemplates;
            private set
            {
                if (Equals(MessageTemplates, value))
                {
                    return;
                }

                messageTemplates = value;
                // Focus and UnFocus read MessageTemplates, and their commands are rebuilt on every
                // read, so both are raised again when the templates change.
                RaisePropertyChanged(nameof(FocusCommand));
                RaisePropertyChanged(nameof(UnFocusCommand));
                RaisePropertyChanged(nameof(MessageTemplates));
            }
        }
        public string Name
        {
            get => name;
            private set
            {
                if (string.Equals(name, value, StringComparison.Ordinal))
                {
                    return;
                }

                name = value;
                RaisePropertyChanged(nameof(Name));
            }
        }

        #region Command
        public ICommand BackButtonCommand => new CommandEx(NavigateBackAsync);
        public ICommand DoneCommand => new CommandEx(DoneCommandAsync);
        public ICommand FocusCommand => new CommandEx(Focus);
        public ICommand UnFocusCommand => new CommandEx(UnFocus);
        #endregion

        /// <summary>
        /// The parameter must be a MessageTemplate sequence, because the direct cast throws for
        /// anything else. Name is set only when a profile is returned, joining first and last name
        /// with a single space.
        /// </summary>
        public override async Task OnNavigatingTo(object parameter)
        {
            this.MessageTemplates = (IEnumerable<MessageTemplate>)parameter;
            var customerProfile = await this.customerProfileServiceClient.GetCustomerProfile(false);
            if (customerProfile != null)
            {
                this.Name = customerProfile?.FirstName + " " + customerProfile?.LastName;
            }
        }
        #endregion

        #region private methods
        private async Task NavigateBackAsync()
        {
            await this.navigationService.GoBack();
        }

        /// <summary>
        /// Saves the templates one at a time and navigates back only after all of them succeed. On
        /// a failure it logs the error and the page stays open, with the earlier templates already
        /// saved.
        /// </summary>
        private async Task DoneCommandAsync()
        {
            try
            {
                foreach (var template in MessageTemplates)
                {
                    await this.messageTemplateService.Put(template);
                }

                await this.navigationService.GoBack();
            }
            catch (Exception ex)
            {
                this.Log().Info(ex, "Error saving message template.");
            }
        }

        /// <summary>
        /// A template argument becomes the only selected template, matched by GuidKey; a null
        /// argument selects every template.
        /// </summary>
        private void Focus(object parameter)
        {
            if (parameter!=null)
            {
                foreach (var template in MessageTemplates)
                {
                    template.IsSelected = false;
                }

                var selectedTemplateType = (MessageTemplate)parameter;
                MessageTemplates.FirstOrDefault(c => c.GuidKey == selectedTemplateType.GuidKey).IsSelected = true;
            }
            else
            {
                foreach (var template in MessageTemplates)
                {
                    template.IsSelected = true;
                }
            }
        }

        private void UnFocus(object isSelected)
        {
            // The argument must be a boxed bool: true selects every template, false changes
            // nothing.
            if ((bool)isSelected)
            {
                foreach (var template in MessageTemplates)
                {
                    template.IsSelected = true;
                }
            }
        }
        #endregion
    }

    /// <summary>
    /// Plain data holder that links a collection item to its model and an optional share.
    /// </summary>
    public class CollectionItemViewModel
    {
        public CollectionItemViewModel()
        {
        }

        public CollectionItemViewModel(CollectionItem item, ModelBase model, Share share)
        {
            CollectionItem = item;
            Model = model;
            Share = share;
        }

        /// <summary>
        /// Passes a null share to the three-argument constructor.
        /// </summary>
        public CollectionItemViewModel(CollectionItem item, ModelBase model) : this(item, model, null)
        {
        }

        public CollectionItem CollectionItem { get; set; }
        public ModelBase Model { get; set; }
        public Share Share { get; set; }
    }
}
