/*
 * Picks each check-in contact's row template: contacts who opted out get the inactive template,
 * all others the active one.
 */
using Xamarin.Forms;

namespace DalleVik.Portable.Pages.CheckInContacts.Selector
{
    public class CheckInContactTemplateSelector : DataTemplateSelector
    {
        public DataTemplate ActiveCheckInContactTemplate { get; set; }
        public DataTemplate InActiveCheckInContactTemplate { get; set; }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            // Each item must be a CheckInContact, since any other type throws on this cast.
            return ((Portable.Models.CheckInContact)item).ContactOptedOut ? InActiveCheckInContactTemplate : ActiveCheckInContactTemplate;
        }
    }
}
