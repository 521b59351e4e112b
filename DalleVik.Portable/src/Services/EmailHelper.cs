/*
 * Builds the text of a support email: a fixed address, a subject from the app SKU and version, and
 * a body listing app info, device info and, once known, the user's email. InitializeDeviceUser
 * must finish before EmailBody is read for the user line to appear. It takes the signed-in user
 * from the auth state and falls back to the stored user.
 */
using System.Threading.Tasks;
using DalleVik.Portable.Models;
using DalleVik.Portable.Storage;

namespace DalleVik.Portable.Services
{
    /// <summary>The app, device and user details that support emails and feedback entries carry.</summary>
    public class EmailHelper
    {
        readonly DeviceInformationServiceBase device;
        readonly ISingletonRepository<User> userRepository;
        readonly IAuthStateService authStateService;
        readonly IRideTypeService rideTypeService;

        public EmailHelper(IConfigurationService configService, DeviceInformationServiceBase device, ISingletonRepository<User> userRepository,
            IAuthStateService authStateService, IRideTypeService rideTypeService)
        {
            this.device = device;
            this.userRepository = userRepository;
            this.authStateService = authStateService;
            this.rideTypeService = rideTypeService;
        }

        public string UserEmail { get; private set; }
        public string UserPhone { get; private set; }
        public string AppInfoFormatted => $"{AppConfig.AppSku} {AppConfig.VersionAndBuildNumber} ({rideTypeService.CurrentRideType})";
        public string DeviceInfoFormatted => $"{device.GetHardwareVersion()}\n{Xamarin.Forms.Device.RuntimePlatform} {device.GetFirmwareVersion()}";
        public string EmailToAddress => "support@vendor.example";
        public string EmailSubject => "Feedback for " + AppConfig.AppSku + " " + AppConfig.Version;
        /// <summary>
        /// Three leading newlines leave room above the details for the user's own text; the user
        /// line is left out while UserEmail is null or empty.
        /// </summary>
        public string EmailBody => "\n\n\nApp Info:\n" + AppInfoFormatted + "\nDevice Info:\n" + DeviceInfoFormatted + (string.IsNullOrEmpty(UserEmail) ? "" : "\nUser: " + UserEmail);

        public async Task InitializeDeviceUser()
        {
            // A null current user falls through to the repository; if both give null, or the user
            // has no profile, UserEmail becomes null.
            var user = authStateService.CurrentUser ?? await userRepository.Get();
            UserEmail = user?.Profile?.Email;
        }
    }
}
