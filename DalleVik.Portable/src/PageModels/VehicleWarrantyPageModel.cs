/*
 * Shows the selected garage member's warranty dates as a list of titled rows. Data is loaded at
 * construction and again whenever the selection changes. The warranty is fetched from the garage
 * service, and rows are built only when its purchase, registration and expiration dates are all
 * set; otherwise the list is emptied. The class also supplies SKU-dependent description text and a
 * command that opens the extended warranty URL.
 */
using DalleVik.Portable.Common.Events;
using Akavache;
using System;
using System.Linq;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using DalleVik.Portable.Models;
using DalleVik.Portable.Services;
using DalleVik.Portable.Extensions;

namespace DalleVik.Portable.PageModels
{
    public class VehicleWarrantyPageModel : SelectedVehiclePageModel
    {

        Warranty _warranty;
        IEnumerable<WarrantyListItemModel> _warrantyListItemCollection = new List<WarrantyListItemModel>();

        public VehicleWarrantyPageModel(IThreadInvocationHelper uIThreadInvocation, IAuthenticationService authenticationService, IGarageService garageService, IEventHub eventHub) : base(uIThreadInvocation, authenticationService, garageService, eventHub)
        {
            // The load is started without being awaited, so the constructor returns before the
            // warranty arrives.
            LoadWarrantyData().Forget();
        }
        public string DescriptionLabelText
        {
            get
            {
                string vehicle;

                // Picks the vehicle noun for the app SKU and inserts it into the format string; an
                // unlisted SKU gives empty text. Literal backslash-n sequences in the resource are
                // turned into real line breaks.
                switch (AppConfig.AppSku)
                {
                    case AppSku.IND:
                        vehicle = StringResources.Bike;
                        break;
                    case AppSku.ORV:
                        vehicle = StringResources.Vehicle;
                        break;
                    case AppSku.SLG:
                        vehicle = StringResources.Slingshot;
                        break;
                    default:
                        return string.Empty;
                }
                return string.Format(StringResources.VehicleEmptyGarageViewWarrantyText, vehicle).Replace("\\n", "\n");
            }
        }

        public string NoVehicleWarrantyText
        {
            get
            {
                return StringResources.VehicleNoWarranty;
            }
        }

        public Warranty Warranty
        {
            get => _warranty;
            set
            {
                if (Equals(_warranty, value))
                {
                    return;
                }

                _warranty = value;

                RaisePropertyChanged(nameof(Warranty));
            }
        }

        public IEnumerable<WarrantyListItemModel> WarrantyListItemCollection
        {
            get => _warrantyListItemCollection;
            set
            {
                // Equals on these collections compares references, so assigning a newly built list
                // always raises the notification, even when its contents are unchanged.
                if (Equals(WarrantyListItemCollection, value))
                {
                    return;
                }

                _warrantyListItemCollection = value;

                RaisePropertyChanged(nameof(WarrantyListItemCollection));
            }
        }

        /// <summary>
        /// A new command is created on every read of this property.
        /// </summary>
        public CommandEx ShowExtendedWarrantyInformation => new CommandEx(() => NavigateToExternalUri(AppConfig.ExtendedWarrantyUrl));

        protected override async void GarageService_OnSelectedGarageMemberChanged(object sender, IGarageable e)
        {
            base.GarageService_OnSelectedGarageMemberChanged(sender, e);
            await LoadWarrantyData();
        }

        async Task LoadWarrantyData()
        {
            // With no selection, both the warranty and the rows are cleared without calling the
            // service.
            if (SelectedGarageMember == null)
            {
                Warranty = null;
                WarrantyListItemCollection = new List<WarrantyListItemModel>();
                return;
            }

            Warranty = await garageService.GetVehicleWarranty(SelectedGarageMember);
            List<WarrantyListItemModel> warranties;

            // Purchase, registration and factory expiration dates must all differ from
            // DateTime.MinValue by date part; if any is unset, the list is emptied. Warranty
            // itself has already been assigned at this point either way.
            if (Warranty != null &&
                (Warranty.RegistrationDate.Date != DateTime.MinValue.Date && Warranty.PurchaseDate.Date != DateTime.MinValue.Date && Warranty.ExpirationDate.Date != DateTime.MinValue.Date))
            {
                // The order of these entries is the order of the rows: purchase, registration,
                // factory expiration, then extended expiration.
                var warrantyItems = new List<(string, DateTime)>();
                warrantyItems.Add((StringResources.WarrantyPurchaseDate, Warranty.PurchaseDate));
                warrantyItems.Add((StringResources.WarrantyRegistrationDate, Warranty.RegistrationDate));
                warrantyItems.Add((StringResources.WarrantyFactoryExpirationDate, Warranty.ExpirationDate));
                warrantyItems.Add((StringResources.WarrantyExtendedExpirationDate, Warranty.RensarenEndDate));

                warranties = new List<WarrantyListItemModel>();

                foreach (var (title, value) in warrantyItems)
                {
                    // Set dates become rows formatted with ToMonthDayYearFormat. The first three
                    // dates always pass because of the check above, so only the extended date can
                    // be unset here.
                    if (ValueIsDefined(value))
                    {
                        warranties.Add(new WarrantyListItemModel
                        {
                            Title = title,
                            Description = value.ToMonthDayYearFormat()
                        });
                    }
                    else if (title == StringResources.WarrantyExtendedExpirationDate)
                    {
                        // When the extended end date is unset, a placeholder row is shown instead.
                        // It reads "learn more" while the factory expiration is today or later and
                        // "not available" once that date has passed; for example, expiration today
                        // gives learn more and yesterday gives not available.
                        warranties.Add(new WarrantyListItemModel
                        {
                            Title = StringResources.WarrantyExtendedPlaceholder,
                            Description = Warranty.ExpirationDate.Date >= DateTime.Now.Date ? StringResources.WarrantyExtendedLearnMore : StringResources.WarrantyExtendedNotAvailable
                        });
                    }
                }
            }
            else
            {
                WarrantyListItemCollection = new List<WarrantyListItemModel>();
                return;
            }

            WarrantyListItemCollection = warranties;
        }

        /// <summary>
        /// Indicates if the value differs from the default DateTime value
        /// </summary>
        /// <param name="value">The DateTime value to check</param>
        /// <returns>True if the value is not equal with the default value</returns>
        bool ValueIsDefined(DateTime value)
        {
            return value.Date != DateTime.MinValue.Date;
        }
    }
}
