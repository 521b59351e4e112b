/*
 * Holds the options for spoofing a vehicle connected over Bluetooth LE: whether B1 gauge values
 * are spoofed, the spoofed VIN and model year, the Ranger150 and RZR200 flags and the helmet-aware
 * flag. The constructor loads each persisted value on a background thread and copies it into the
 * matching property. It then fills an empty VIN or zero year with defaults. The VIN and model year
 * setters write through to storage themselves, but the four bool settings are stored only when
 * their command runs. Running a vehicle flag's command also swaps a default VIN for the one that
 * matches that flag.
 */
using System;
using DalleVik.Portable.Extensions;
using DalleVik.Portable.Services;

namespace DalleVik.Portable.PageModels
{
    public class BluetoothLEVehicleOptionsPageModel : PageModelBase
    {
        /// <summary>
        /// A VIN equal to one of these three constants counts as a default that
        /// SetDefaultVINsAndModelYear may swap. Any other VIN is treated as user input and is kept
        /// while the Ranger150 or RZR200 flag is on.
        /// </summary>
        private const string DefaultRanger150VIN = "L6KHZA159JS001135";
        private const string DefaultRZR200VIN = "L6KHCB186NS000001";
        private const string DefaultSportsmanVIN = "4XAZN85A8DA534976";

        /// <summary>
        /// Applied only when the Ranger150 flag is off in SetInitialDefaultVINsAndModelYear, and
        /// only when both vehicle flags are off in SetDefaultVINsAndModelYear.
        /// </summary>
        private const int DefaultSportsmanModelYear = 2021;
        /// <summary>
        /// These handles stay null until the background load in the constructor assigns them. Until
        /// then the setters and commands skip writing to storage, so a change made before loading
        /// finishes is held only in memory.
        /// </summary>
        private IPersisted<bool> persistedSpoofB1GaugeValuesSetting;
        private IPersisted<string> persistedSpoofedVINSetting;
        private IPersisted<int> persistedSpoofedModelYearSetting;
        private IPersisted<bool> persistedRanger150BleSetting;
        private IPersisted<bool> persistedRZR200BleSetting;
        private IPersisted<bool> persistedIsVehicleHelmetAwareSetting;

        private string spoofedVIN;
        private int spoofedModelYear;

        public BluetoothLEVehicleOptionsPageModel(IConfigurationService configurationService, IThreadInvocationHelper threadHelper)
        {
            // The loads run in a fixed order, and each handle is assigned before its property is
            // set. Because of this, the VIN and year setters already see a non-null handle and
            // write the loaded value straight back. Defaults are applied last, once both vehicle
            // flags are known.
            threadHelper.InvokeOnBackgroundThread(async () =>
            {
                persistedSpoofB1GaugeValuesSetting = await configurationService.GetPersistedProperty<bool>(nameof(SpoofB1GaugeValues));
                SpoofB1GaugeValues = persistedSpoofB1GaugeValuesSetting.Value;

                persistedSpoofedVINSetting = await configurationService.GetPersistedProperty<string>(nameof(SpoofedVIN));
                SpoofedVIN = persistedSpoofedVINSetting.Value;

                persistedSpoofedModelYearSetting = await configurationService.GetPersistedProperty<int>(nameof(SpoofedModelYear));
                SpoofedModelYear = persistedSpoofedModelYearSetting.Value;

                persistedRanger150BleSetting = await configurationService.GetPersistedProperty<bool>(nameof(IsVehicleAddedViaBleRanger150));
                IsVehicleAddedViaBleRanger150 = persistedRanger150BleSetting.Value;

                persistedRZR200BleSetting = await configurationService.GetPersistedProperty<bool>(nameof(IsVehicleAddedViaBleRZR200));
                IsVehicleAddedViaBleRZR200 = persistedRZR200BleSetting.Value;

                persistedIsVehicleHelmetAwareSetting = await configurationService.GetPersistedProperty<bool>(nameof(IsVehicleHelmetAware));
                IsVehicleHelmetAware = persistedIsVehicleHelmetAwareSetting.Value;

                SetInitialDefaultVINsAndModelYear();
            });
        }

        bool spoofB1GaugeValues;
        public bool SpoofB1GaugeValues
        {
            get => spoofB1GaugeValues;
            set
            {
                if (spoofB1GaugeValues == value)
                    return;

                spoofB1GaugeValues = value;
                // The command getter builds a new CommandEx on every read, so raising its name
                // makes bindings fetch a fresh instance.
                RaisePropertyChanged(nameof(SpoofValuesCommand));
                RaisePropertyChanged(nameof(SpoofB1GaugeValues));
            }
        }

        bool isVehicleAddedViaBleRanger150;
        public bool IsVehicleAddedViaBleRanger150
        {
            get => isVehicleAddedViaBleRanger150;
            set
            {
                if (isVehicleAddedViaBleRanger150 == value)
                    return;

                isVehicleAddedViaBleRanger150 = value;
                // VehiclesAddedViaBleAreNotYouth has no field of its own, so both vehicle flag
                // setters raise it. Both vehicle commands are raised too, because either flag
                // decides which default VIN applies.
                RaisePropertyChanged(nameof(VehiclesAddedViaBleAreNotYouth));
                RaisePropertyChanged(nameof(VehicleAddedViaBleIsRanger150Command));
                RaisePropertyChanged(nameof(VehicleAddedViaBleIsRZR200Command));
                RaisePropertyChanged(nameof(IsVehicleAddedViaBleRanger150));
            }
        }

        bool isVehicleAddedViaBleRZR200;
        public bool IsVehicleAddedViaBleRZR200
        {
            get => isVehicleAddedViaBleRZR200;
            set
            {
                if (isVehicleAddedViaBleRZR200 == value)
                    return;

                isVehicleAddedViaBleRZR200 = value;
                RaisePropertyChanged(nameof(VehiclesAddedViaBleAreNotYouth));
                RaisePropertyChanged(nameof(VehicleAddedViaBleIsRanger150Command));
                RaisePropertyChanged(nameof(VehicleAddedViaBleIsRZR200Command));
                RaisePropertyChanged(nameof(IsVehicleAddedViaBleRZR200));
            }
        }
        
        /// <summary>
        /// True only when both flags are off; for example, Ranger150 on and RZR200 off gives false.
        /// </summary>
        public bool VehiclesAddedViaBleAreNotYouth => !IsVehicleAddedViaBleRanger150 && !IsVehicleAddedViaBleRZR200;

        bool isVehicleHelmetAware;
        public bool IsVehicleHelmetAware
        {
            get => isVehicleHelmetAware;
            set
            {
                if (isVehicleHelmetAware == value)
                    return;

                isVehicleHelmetAware = value;
                RaisePropertyChanged(nameof(VehicleIsHelmetAwareCommand));
                RaisePropertyChanged(nameof(IsVehicleHelmetAware));
            }
        }

        public string SpoofedVIN
        {
            get => spoofedVIN;
            set
            {
                // Ordinal comparison means a VIN that differs only in letter case counts as a
                // change and is stored.
                if (string.Equals(spoofedVIN, value, StringComparison.Ordinal))
                    return;
                
                spoofedVIN = value;
                RaisePropertyChanged(nameof(VehicleAddedViaBleIsRanger150Command));
                RaisePropertyChanged(nameof(VehicleAddedViaBleIsRZR200Command));
                RaisePropertyChanged(nameof(SpoofedVIN));
                if (persistedSpoofedVINSetting != null)
                    persistedSpoofedVINSetting.Value = value;
            }
        }

        public int SpoofedModelYear
        {
            get => spoofedModelYear;
            set
            {
                if (spoofedModelYear == value)
                    return;
                
                spoofedModelYear = value;
                RaisePropertyChanged(nameof(VehicleAddedViaBleIsRanger150Command));
                RaisePropertyChanged(nameof(VehicleAddedViaBleIsRZR200Command));
                RaisePropertyChanged(nameof(SpoofedModelYear));
                if (persistedSpoofedModelYearSetting != null)
                    persistedSpoofedModelYearSetting.Value = value;
            }
        }

        public CommandEx SpoofValuesCommand => new CommandEx(() =>
        {
            if (persistedSpoofB1GaugeValuesSetting != null)
                persistedSpoofB1GaugeValuesSetting.Value = SpoofB1GaugeValues;
        });

        /// <summary>
        /// Stores the current Ranger150 flag, then re-applies the default VIN rules. These may
        /// overwrite SpoofedVIN and, when no vehicle flag is on, SpoofedModelYear.
        /// </summary>
        public CommandEx VehicleAddedViaBleIsRanger150Command => new CommandEx(() =>
        {
            if (persistedRanger150BleSetting != null)
                persistedRanger150BleSetting.Value = IsVehicleAddedViaBleRanger150;
            SetDefaultVINsAndModelYear();
        });
        
        public CommandEx VehicleAddedViaBleIsRZR200Command => new CommandEx(() =>
        {
            if (persistedRZR200BleSetting != null)
                persistedRZR200BleSetting.Value = IsVehicleAddedViaBleRZR200;
            SetDefaultVINsAndModelYear();
        });
        
        public CommandEx VehicleIsHelmetAwareCommand => new CommandEx(() =>
        {
            if (persistedIsVehicleHelmetAwareSetting != null)
                persistedIsVehicleHelmetAwareSetting.Value = IsVehicleHelmetAware;
        });
        
        /// <summary>
        /// Only fills gaps: a null or empty VIN and a zero year are replaced, and any stored value
        /// stays. When Ranger150 is off, including when only RZR200 is on, the Sportsman VIN and
        /// year are used. The Ranger150 branch leaves the year unchanged.
        /// </summary>
        private void SetInitialDefaultVINsAndModelYear()
        {
            if (IsVehicleAddedViaBleRanger150)
            {
                if (string.IsNullOrEmpty(SpoofedVIN))
                    SpoofedVIN = DefaultRanger150VIN;
            }
            else
            {
                if (string.IsNullOrEmpty(SpoofedVIN))
                    SpoofedVIN = DefaultSportsmanVIN;
                
                if (SpoofedModelYear == 0)
                    SpoofedModelYear = DefaultSportsmanModelYear;
            }
        }

        /// <summary>
        /// Ranger150 takes precedence when both flags are on. In the two vehicle branches, only a
        /// VIN equal to another default is swapped: with Ranger150 on, DefaultSportsmanVIN becomes
        /// DefaultRanger150VIN, while a hand-typed VIN stays. With neither flag on, the VIN and
        /// year are always reset to the Sportsman defaults, replacing any custom values.
        /// </summary>
        private void SetDefaultVINsAndModelYear()
        {
            if (IsVehicleAddedViaBleRanger150)
            {
                if (SpoofedVIN == DefaultSportsmanVIN || SpoofedVIN == DefaultRZR200VIN)
                    SpoofedVIN = DefaultRanger150VIN;
            }
            else if (IsVehicleAddedViaBleRZR200)
            {
                if (SpoofedVIN == DefaultSportsmanVIN || SpoofedVIN == DefaultRanger150VIN)
                    SpoofedVIN = DefaultRZR200VIN;
            }
            else
            {
                if (SpoofedVIN != DefaultSportsmanVIN)
                    SpoofedVIN = DefaultSportsmanVIN;
                
                if (SpoofedModelYear != DefaultSportsmanModelYear)
                    SpoofedModelYear = DefaultSportsmanModelYear;
            }
        }
    }
}
