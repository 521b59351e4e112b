using System;
using System.Collections.Generic;
using System.Linq;
using DalleVik.Portable.Models;
using DalleVik.Portable.Models.ConnectedVehicle.Telemetry;
using DalleVik.Portable.Models.Gauge;
using Xamarin.Forms;
using Xunit;

namespace DalleVik.Tests.Portable.Models;

public class VehicleHealthTests
{
    const string Red = "#FF0000", Yellow = "#FFFF00", Green = "#00FF00", Orange = "#FF8000";

    static VehicleHealthValue Health(string key, string name) => new VehicleHealthValue
    {
        DisplayName = name,
        Thresholds = new VehicleHealthThreshold
        {
            HealthValueKey = key,
            VeryLow = new VehicleHealthRating { Value = 10, Color = Red },
            Low = new VehicleHealthRating { Value = 20, Color = Yellow },
            Ok = new VehicleHealthRating { Color = Green },
            High = new VehicleHealthRating { Value = 80, Color = Orange },
        }
    };

    // The garage shows a connected vehicle's health: one gauge per value of its model health set, read from its telemetry.
    [Fact]
    public void HealthGaugesAreFilledFromTheVehiclesTelemetry()
    {
        var data = new ConnectedVehicleData
        {
            ModelHealthSet = new ModelHealthSet
            {
                EquipmentHealthValues = new List<VehicleHealthValue>
                {
                    Health("fuelLevel", "Fuel"), Health("frontLeft", "Tires"), Health("frontRight", "Tires"), Health("engineOilLevel", "Oil")
                }
            },
            Telemetry = new VehicleTelemetry
            {
                FuelLevel = new ValueTelemetry<double> { Value = 15, TimestampSeconds = 1700000000 },
                TirePressure = new TirePressureValueTelemetry { FrontLeft = 200, FrontRight = 210, TimestampSeconds = 1700000000 },
            }
        };

        var gauges = new OrvGaugeConfiguration(data, null).Gauges;

        var fuel = Assert.Single(gauges.OfType<GaugeValues>(), g => g.DisplayName == "Fuel");
        Assert.Equal(15f, fuel.Value);
        Assert.Equal(Color.FromHex(Yellow), fuel.Color);
        var tires = Assert.Single(gauges.OfType<TirePressureGaugeValues>());
        Assert.Equal(210f, tires.Value);
        Assert.Equal(200, tires.FrontLeft);
        Assert.Equal(210, tires.FrontRight);
        Assert.Null(Assert.Single(gauges.OfType<GaugeValues>(), g => g.DisplayName == "Oil").Value);
    }

    // The health page shows the newest readings under their time, and older readings apart under theirs.
    [Fact]
    public void OlderReadingsAreGroupedApartFromTheNewest()
    {
        var data = new ConnectedVehicleData
        {
            ModelHealthSet = new ModelHealthSet
            {
                EquipmentHealthValues = new List<VehicleHealthValue> { Health("fuelLevel", "Fuel"), Health("engineOilLevel", "Oil") }
            },
            Telemetry = new VehicleTelemetry
            {
                FuelLevel = new ValueTelemetry<double> { Value = 15, TimestampSeconds = 1700000000 },
                EngineOilLevel = new ValueTelemetry<double> { Value = 50, TimestampSeconds = 1600000000 },
            }
        };

        var configuration = new OrvGaugeConfiguration(data, null);

        Assert.Equal("Fuel", Assert.Single(configuration.GroupByTimestampLatest.GaugeValues).DisplayName);
        Assert.Equal("Oil", Assert.Single(configuration.GroupByTimestampOther.GaugeValues).DisplayName);
    }

    // A reading on a band's bound takes that band's colour; beyond two bounds the outer band wins.
    [Fact]
    public void ThresholdBandsIncludeTheirBoundAndTheOuterBandWins()
    {
        var thresholds = Health("fuelLevel", "Fuel").Thresholds;

        Assert.Equal(Color.FromHex(Yellow), thresholds.GetColor(20));
        Assert.Equal(Color.FromHex(Red), thresholds.GetColor(10));
        Assert.Equal(Color.FromHex(Red), thresholds.GetColor(5));
        Assert.Equal(Color.FromHex(Green), thresholds.GetColor(50));
        Assert.Equal(Color.FromHex(Orange), thresholds.GetColor(80));
        Assert.Equal(Color.Transparent, thresholds.GetColor(null));
    }

    // Telemetry stamps arrive in seconds or in milliseconds since 1970; both give the same time.
    [Fact]
    public void TelemetryStampsInSecondsOrMillisecondsGiveTheSameTime()
    {
        var seconds = new ValueTelemetry<double> { TimestampSeconds = 1700000000 };
        var milliseconds = new ValueTelemetry<double> { TimestampSeconds = 1700000000000 };

        Assert.Equal(new DateTime(2023, 11, 14, 22, 13, 20, DateTimeKind.Utc), seconds.TimestampUTCDateTime);
        Assert.Equal(seconds.TimestampUTCDateTime, milliseconds.TimestampUTCDateTime);
    }

    // A live update replaces a reading that came with a stamp in seconds; the exported reading does not carry the old stamp with the new value.
    [Fact]
    public void AnUpdatedReadingIsNotExportedWithItsOldStamp()
    {
        var telemetry = new VehicleTelemetry { FuelLevel = new ValueTelemetry<double> { Value = 15, TimestampSeconds = 1700000000 } };

        Assert.True(telemetry.UpdateTelemetryValue(Health("fuelLevel", "Fuel"), 40.0, new DateTime(2024, 1, 1, 0, 0, 0, DateTimeKind.Utc)));

        var fuel = telemetry.ToDto().FuelLevel;
        Assert.Equal(40.0, fuel.Value);
        Assert.NotEqual(1700000000, fuel.Timestamp);
    }

    // A vehicle's trouble code notification, read from the server's list, keeps its fault code when the app turns it back into the server's form.
    [Fact]
    public void ATroubleCodeNotificationKeepsItsFaultCodeInTheFormItIsSentBackIn()
    {
        var list = Newtonsoft.Json.JsonConvert.DeserializeObject<DalleVik.Portable.Models.Notifications.Abstractions.NotificationsDto>(
            "[{\"id\":\"3f2b1c4d-5e6f-4a7b-8c9d-0e1f2a3b4c5d\",\"type\":7,\"campaignType\":\"Maintenance\",\"title\":\"Engine fault\",\"properties\":{\"vin\":\"1ABCD23EF4G567890\",\"faultCodeInformation\":{\"spn\":\"110\",\"fmi\":\"0\",\"sourceAddress\":\"0\"}}}]");

        var dto = (DalleVik.Portable.Models.DTOs.TrailApi.Notifications.DiagnosticTroubleNotificationDto)Assert.Single(list.ToNotifications()).ToDto();

        var fault = dto.Properties.FaultCodeInformation;
        Assert.Equal(("110", "0", "0"), (fault?.SPN, fault?.FMI, fault?.SourceAddress));
    }
}
