/*
 * Checks that a vehicle platform converted from the server's FCS JSON offers a feature only when
 * it is listed with isAvailable true. A feature listed as false and a feature not listed are both
 * refused. An empty JSON object converts to a platform whose Items list is empty rather than null.
 */
using DalleVik.Portable.Models;
using Newtonsoft.Json;
using Xunit;

namespace DalleVik.Tests.Portable.Models;

public class FcsFeatureTests
{
    // The server's FCS answer decides which vehicle features (remote wake, diagnosis, reminders) the app offers.
    [Fact]
    public void FeatureIsOfferedOnlyWhenTheVehiclesPlatformListsItAsAvailable()
    {
        // One item with two features: one available, one not.
        const string json = "{\"items\":[{\"features\":[{\"name\":\"RemoteWake\",\"isAvailable\":true},{\"name\":\"IssueDiagnosis\",\"isAvailable\":false}]}]}";

        var platform = JsonConvert.DeserializeObject<FCSModelPlatformDto>(json).ConvertToFCSModelPlatform();
        var vehiclePlatform = platform.Items[0];

        Assert.True(vehiclePlatform.IsFeatureAvailable("RemoteWake"));
        Assert.False(vehiclePlatform.IsFeatureAvailable("IssueDiagnosis"));
        Assert.False(vehiclePlatform.IsFeatureAvailable("MaintenanceReminders"));
        Assert.Empty(JsonConvert.DeserializeObject<FCSModelPlatformDto>("{}").ConvertToFCSModelPlatform().Items);
    }
}
