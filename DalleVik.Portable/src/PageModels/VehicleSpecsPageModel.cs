/*
 * Loads the specification of the selected vehicle and shapes it into headed groups of attributes
 * for display. A load starts when the page loads and again whenever the selected garage member
 * changes. Each load raises the busy flag and calls the specs service with a token tied to the
 * page's lifetime and a 20-second timeout. It then stores the result on the main thread and sets
 * ShowNoVehicleSpec when nothing came back. Setting VehicleSpec refreshes Name and
 * AttributeGroups, which are recomputed from it on every read. Closing the page cancels and
 * discards the shared cancellation source.
 */
using Acr.UserDialogs;
using DalleVik.Portable.Common.Events;
using DalleVik.Portable.Extensions;
using DalleVik.Portable.Models;
using DalleVik.Portable.Models.VehicleSpecs;
using DalleVik.Portable.Services;
using System;
using System.Linq;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Splat;

namespace DalleVik.Portable.PageModels
{
    /// <summary>
    /// SelectedGarageMember, garage selection events and uIThreadInvocation come from the base
    /// class, and IEnableLogger lets the class call this.Log() for warnings.
    /// </summary>
    public class VehicleSpecsPageModel : SelectedVehiclePageModel, IEnableLogger
    {
        /// <summary>
        /// A bindable group that holds one group's attributes plus a Header that raises its own
        /// change notification; ToString returns the header text.
        /// </summary>
        public class VehicleSpecAttributeGroupMember : ObservableCollection<VehicleSpecAttribute>
        {
            string _header = string.Empty;

            public VehicleSpecAttributeGroupMember(IEnumerable<VehicleSpecAttribute> vehicleSpecAttributes) : base(vehicleSpecAttributes)
            {
                
            }

            public string Header
            {
                get => _header;
                set
                {
                    if (string.Equals(_header, value, StringComparison.Ordinal))
                    {
                        return;
                    }

                    _header = value;
                    OnPropertyChanged(new PropertyChangedEventArgs(nameof(Header)));
                }
            }

            public override string ToString() => Header;
        }

        readonly INavigationService navigationService;
        readonly IVehicleSpecsService vehicleSpecsService;
        VehicleSpec _vehicleSpec;

        public VehicleSpecsPageModel(INavigationService navigationService, IVehicleSpecsService vehicleSpecsService, IAuthenticationService authenticationService, IGarageService garageService, IEventHub eventHub, IThreadInvocationHelper uiThreadInvocation) : base(uiThreadInvocation, authenticationService, garageService, eventHub)
        {
            this.navigationService = navigationService;
            this.vehicleSpecsService = vehicleSpecsService;
            this.BackCommand = new CommandEx(OnBackAsync);
        }
        public CommandEx BackCommand { get; }
        public VehicleSpec VehicleSpec
        {
            get => _vehicleSpec;
            set
            {
                if (Equals(_vehicleSpec, value))
                {
                    return;
                }

                _vehicleSpec = value;
                // Name and AttributeGroups are computed from VehicleSpec, so their notifications
                // are raised here along with the spec's own.
                RaisePropertyChanged(nameof(Name));
                RaisePropertyChanged(nameof(AttributeGroups));
                RaisePropertyChanged(nameof(VehicleSpec));
            }
        }

        bool _showNoVehicleSpec;
        public bool ShowNoVehicleSpec
        {
            get => _showNoVehicleSpec;
            set
            {
                if (_showNoVehicleSpec == value)
                {
                    return;
                }
                _showNoVehicleSpec = value;
                RaisePropertyChanged(nameof(ShowNoVehicleSpec));
            }
        }

        bool _isRetrievingVehicleSpec;
        public bool IsRetrievingVehicleSpec
        {
            get => _isRetrievingVehicleSpec;
            set
            {
                if (_isRetrievingVehicleSpec == value)
                {
                    return;
                }
                _isRetrievingVehicleSpec = value;
                RaisePropertyChanged(nameof(IsRetrievingVehicleSpec));
            }
        }

        public string EmptyImage => "TabBarGarage.png";

        /// <summary>
        /// For example, ModelYear 2020 and ModelGroup "X" give "2020 X". The result is empty when
        /// there is no spec or when the selected member is not a Vehicle.
        /// </summary>
        public string Name
        {
            get
            {
                if (VehicleSpec == null)
                {
                    return string.Empty;
                }

                if(SelectedGarageMember is Vehicle v)
                {
                    return $"{VehicleSpec.ModelYear} {v.ModelGroup}";
                }
                else
                {
                    var _ = SelectedGarageMember;
                    return string.Empty;
                }
            }
        }


        /// <summary>
        /// Groups with a header keep their order. The attributes of every group whose header is
        /// null, empty or whitespace are merged, in order, into one final group headed by
        /// VehicleSpecsEmptyHeader, which is added only when that merged list is not empty. For
        /// example, groups A, "", B, " " yield A, B, then one group holding the attributes of both
        /// blank-header groups. A new list is built on every read.
        /// </summary>
        public IEnumerable<VehicleSpecAttributeGroupMember> AttributeGroups
        {
            get
            {
                if (VehicleSpec?.AttributeGroups == null)
                {
                    return new List<VehicleSpecAttributeGroupMember>();
                }

                var populatedGroups = VehicleSpec.AttributeGroups.Where(g => !string.IsNullOrWhiteSpace(g.Header)).ToList();
                var unpopulatedAttributes = VehicleSpec.AttributeGroups.Where(g => string.IsNullOrWhiteSpace(g.Header));
                var combinedUnpopulatedAttributes = new List<VehicleSpecAttribute>();

                foreach (var attributeGroup in unpopulatedAttributes)
                {
                    combinedUnpopulatedAttributes.AddRange(attributeGroup.Attributes);
                }

                if (combinedUnpopulatedAttributes.Any())
                {
                    populatedGroups.Add(new VehicleSpecAttributeGroup
                    {
                        Header = StringResources.VehicleSpecsEmptyHeader,
                        Attributes = combinedUnpopulatedAttributes
                    });
                }

                return populatedGroups.Select(g => new VehicleSpecAttributeGroupMember(g.Attributes){ Header = g.Header }).ToList();
            }
        }

        /// <summary>
        /// Shared by every retrieval so that closing the page cancels any request in flight;
        /// OnClosing cancels it, disposes it and clears the field.
        /// </summary>
        CancellationTokenSource pageGlobalCTS = new CancellationTokenSource();

        #region overrides
        public override Task OnLoading(object parameter = null)
        {
            // Started without awaiting, so loading the page is not held up; failures are logged
            // inside the wrapper.
            RetrieveVehicleSpecAndForget();
            return base.OnLoading(parameter);
        }

        public override Task OnClosing()
        {
            // The null-conditional calls make a second close do nothing.
            pageGlobalCTS?.Cancel();
            pageGlobalCTS?.Dispose();
            pageGlobalCTS = null;

            return base.OnClosing();
        }
        #endregion overrides

        #region api
        /// <summary>
        /// Wraps the async load for callers that cannot await. An exception escaping an async void
        /// method would not be observed, so it is caught and logged here.
        /// </summary>
        public async void RetrieveVehicleSpecAndForget()
        {
            try
            {
                await RetrieveVehicleSpecAsync();
            }
            catch (Exception ex)
            {
                this.Log().Warn(ex, StringResources.VehicleSpecsPageEmpty);
            }
        }

        public async Task RetrieveVehicleSpecAsync()
        {
            // A call made while another retrieval is running returns at once without loading
            // anything.
            if (IsRetrievingVehicleSpec)
            {
                return;
            }

            // This stays null when the selected member is not a Vehicle or when the call fails or
            // is cancelled, so the finally block clears the spec and shows the empty state.
            VehicleSpec newVehicleSpec = null;

            try
            {
                await uIThreadInvocation.InvokeOnMainThreadAsync(() => IsRetrievingVehicleSpec = true);

                if (SelectedGarageMember is Vehicle vehicle)
                {
                    //create a new cancellation token that can be cancelled by the OnClosing method 
                    //and has its own timeout to not hold anything up for too long.
                using (CancellationTokenSource timeoutCTS = CancellationTokenSource.CreateLinkedTokenSource(pageGlobalCTS.Token))
                    {
                        // The linked source is cancelled by whichever comes first: the page
                        // closing or 20 seconds passing.
                        timeoutCTS.CancelAfter(TimeSpan.FromSeconds(20));
                        newVehicleSpec = await vehicleSpecsService.GetVehicleSpec(vehicle, timeoutCTS.Token);
                    }
                }     
            }
            catch (Exception ex)
            {
                // Cancellation from a close or a timeout is expected and is not logged; any other
                // failure is logged as a warning.
                if (!(ex is OperationCanceledException))
                {
                    this.Log().Warn(ex, StringResources.VehicleSpecsPageEmpty);
                }
            }
            finally
            {
                // The finally block runs on every path, including when no vehicle is selected, so
                // the busy flag is cleared each time. ShowNoVehicleSpec is computed after the new
                // spec has been assigned.
                await uIThreadInvocation.InvokeOnMainThreadAsync(() =>
                {
                    VehicleSpec = newVehicleSpec;
                    IsRetrievingVehicleSpec = false;
                    ShowNoVehicleSpec = VehicleSpec == null;
                });
            }
        }

        

        /// <summary>
        /// The base handler runs first, then a new retrieval starts; if a retrieval is still
        /// running, the guard makes this call return without reloading.
        /// </summary>
        protected override async void GarageService_OnSelectedGarageMemberChanged(object sender, IGarageable e)
        {
            base.GarageService_OnSelectedGarageMemberChanged(sender, e);
            await RetrieveVehicleSpecAsync();
        }
        #endregion api

        #region private
        async Task OnBackAsync()
        {
            await navigationService.GoBack();
        }
        #endregion private
    }
}
