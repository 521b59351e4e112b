/*
 * Builds a LiveRamp segment tagging query and sends it through the LiveRamp service client. The
 * query always carries the partner parameter and an env value taken from the app's environment in
 * lower case. When app tracking permission is granted, it also carries the device advertising id
 * and a code for its platform. Any exception along the way, from the permission check, the id
 * lookup or the send, is logged as a warning and swallowed, so callers never see a failure.
 */
using System;
using System.Threading.Tasks;
using DalleVik.Portable.Permissions;
using DalleVik.Portable.Services.Device;
using Splat;
using Xamarin.Essentials;

namespace DalleVik.Portable.Services;

public class LiveRampService : ILiveRampService, IEnableLogger
{
    const string AdvertisingIdTypeValueIOS = "6";
    const string AdvertisingIdTypeValueAndroid = "5";
        
    const string BaseUrlParameters = "segment?pid=PARTNER_ID";
    /// <summary>
    /// {0} takes the advertising id type code and {1} the id itself; string.Format inserts both as
    /// they are, without URL encoding.
    /// </summary>
    const string AdvertizingUrlParameters = "&it={0}&iv={1}";
    /// <summary>
    /// %3D is the URL-encoded '=', so the pdata value reads env=&lt;environment&gt;.
    /// </summary>
    const string CustomData = "&pdata=env%3D{0}";

    private readonly ILiveRampServiceClient liveRampServiceClient;
    private readonly IXamarinEssentialsService xamarinEssentialsService;
    private readonly IAppTrackingTransparencyPermission appTrackingTransparencyPermission;
    private readonly IDeviceInfoService deviceInfoService;

    private string identifierTypeValue = string.Empty;
    private string identifierValue = string.Empty;

    public LiveRampService(ILiveRampServiceClient liveRampServiceClient, IXamarinEssentialsService xamarinEssentialsService,
        IAppTrackingTransparencyPermission appTrackingTransparencyPermission, IDeviceInfoService deviceInfoService)
    {
        this.liveRampServiceClient = liveRampServiceClient;
        this.xamarinEssentialsService = xamarinEssentialsService;
        this.appTrackingTransparencyPermission = appTrackingTransparencyPermission;
        this.deviceInfoService = deviceInfoService;
    }

    public async Task SendLiveRampTagging()
    {
        try
        {
            string formattedParams = BaseUrlParameters;
                
            //If allowed tracking, always include the advertizing id in the tagging.
            if(await appTrackingTransparencyPermission.CheckStatusAsync() == PermissionStatus.Granted)
            {
                string advertizingID = await deviceInfoService.GetAdvertizingID();
                string advertizingIdType = string.Empty;
                // Any platform other than iOS is sent with the Android type code.
                if (xamarinEssentialsService.DevicePlatform == DevicePlatform.iOS)
                {
                    advertizingIdType = AdvertisingIdTypeValueIOS;
                }
                else
                {
                    advertizingIdType = AdvertisingIdTypeValueAndroid;
                }

                formattedParams += string.Format(AdvertizingUrlParameters, advertizingIdType, advertizingID);
            }
                
            //Finish out the url with custom data for differentiating the environment the request was sent from.
            string url = formattedParams + string.Format(CustomData, AppConfig.Environment.ToString().ToLower());
                
            //Make the call to live ramp api. It's important that AdvertizingID required params already handled.
            await liveRampServiceClient.SendLiveRampTaggingData(url);
        }
        catch (Exception e)
        {
            this.Log().Warn(e, "Could not send live ramp tagging data.");
        }
    }
}
