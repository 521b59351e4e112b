namespace DalleVik.Portable.Models.ConnectedVehicle.Telemetry
{
    public static class AdditionalTelemetryConsts
    {
        public const string DistanceUntilOilChange = "distanceUntilOilChange";
        public const string FuelRange = "fuelRange";
        public const string FuelLevel = "fuelLevel";
        public const string Hours = "hours";
        public const string MaximumOilLife = "maximumOilLife";
        /// <summary>
        /// The key is "electric", not the member name EVFlag.
        /// </summary>
        public const string EVFlag = "electric";
        public const string Odometer = "odometer";
        public const string AmbientAirTemperature = "ambientAirTemperature";
        /// <summary>
        /// Unlike the other keys, this one starts with an uppercase letter; key lookups by string
        /// are case-sensitive, so keep it as written.
        /// </summary>
        public const string CarBatteryVoltage = "CarBatteryVoltage";

        public static class IgnitionStatusConsts
        {
            public const string Run = "run";
            public const string Off = "off";
        }

        /// <summary>
        /// Charge status codes run from 0 to 15. Codes 3 to 12 are reserved, so a reading in that
        /// range matches only a reserved constant and no named state.
        /// </summary>
        public static class ChargingStatusTypes
        {
            public const int ChargeStatusIdle = 0;                // Engine is not running. Charging is required. Vehicle Is Plugged In
            public const int ChargeStatusCharging = 1;                // Vehicle is plugged in, Connected and Charging
            public const int ChargeStatusFullyCharged = 2;                // Engine is running. Charging is not required. Vehicle is plugged in but no charging is required.
            public const int ChargeStatusReserved3 = 3;                // 3 – 12 Reserved for future use.
            public const int ChargeStatusReserved4 = 4;                // 3 – 12 Reserved for future use.
            public const int ChargeStatusReserved5 = 5;                // 3 – 12 Reserved for future use.
            public const int ChargeStatusReserved6 = 6;                // 3 – 12 Reserved for future use.
            public const int ChargeStatusReserved7 = 7;                // 3 – 12 Reserved for future use.
            public const int ChargeStatusReserved8 = 8;                // 3 – 12 Reserved for future use.
            public const int ChargeStatusReserved9 = 9;                // 3 – 12 Reserved for future use.
            public const int ChargeStatusReserved10 = 10;                // 3 – 12 Reserved for future use.
            public const int ChargeStatusReserved11 = 11;                // 3 – 12 Reserved for future use.
            public const int ChargeStatusReserved12 = 12;               // 3 – 12 Reserved for future use.
            public const int ChargeStatusBatteryFailure = 13;                // Battery failure
            public const int ChargeStatusChargerFailure = 14;                // Charging failure
            public const int ChargeStatusNotAvailable = 15;
        }

        public static class TirePressureTelemetryConsts
        {
            public const string Front = "tirePressuresFrontRight";
            public const string FrontLeft = "frontLeft";
            public const string FrontRight = "frontRight";
            public const string Rear = "rear";
            public const string RearLeft = "rearLeft";
            public const string RearRight = "rearRight";
            /// <summary>
            /// FrontMult and RearMult are full key names, unlike the short position names
            /// FrontLeft, Rear and the others.
            /// </summary>
            public const string FrontMult = "tirePressuresFront";
            public const string RearMult = "tirePressuresRear";
        }

        /// <summary>
        /// Prefix is declared after the constants that use it. Const initialisers may refer to a
        /// later const, so FrontLeft is "tirePressureLowIndicators_FrontLeft".
        /// </summary>
        public static class TirePressureLowIndicators
        {
            public const string Front = Prefix + "Front";
            public const string FrontLeft = Prefix + "FrontLeft";
            public const string FrontRight = Prefix + "FrontRight";
            public const string Rear = Prefix + "Rear";
            public const string RearLeft = Prefix + "RearLeft";
            public const string RearRight = Prefix + "RearRight";

            private const string Prefix = "tirePressureLowIndicators_";
        }
    }
}
