/*
 * Base view model that raises property-change notifications, tracks the metric/imperial setting
 * and maps itself to a page. ResolveViewModel takes an instance from the TinyIoC container, stores
 * the navigation parameter and starts OnNavigatedTo without awaiting it, keeping that task in
 * OnNavigatedToStatus. ResolveToView then finds the page type whose name matches and binds it to
 * the view model. The constructor subscribes to UseMetricChangedMessage, and each message updates
 * UseMetric and re-raises every name listed in UnitDependentProperties. DoneCommand drops that
 * subscription before running HandleDone.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Acr.UserDialogs;
using DalleVik.Portable.Services;
using TinyIoC;
using Xamarin.Forms;
namespace DalleVik.Portable.PageModels
{
    public class ViewModelBase:INotifyPropertyChanged,IMessenger
    {
        public ViewModelBase()
        {
            DialogService = TinyIoCContainer.Current.Resolve<IUserDialogs>();
            UnitDependentProperties = new List<string>();
            // The unsubscribe runs before HandleDone, so the view model stops reacting to unit
            // changes even if HandleDone throws; the can-execute lambda returns true, so the
            // command is never disabled.
            DoneCommand = new CommandEx(async () =>
            {
                this.Unsubscribe<UseMetricChangedMessage>();                
                await HandleDone();
            },() => {
				return true;
			});

	        this.SubscribeOnMainThread<UseMetricChangedMessage>(OnUseMetricChanged);
        }

        public event PropertyChangedEventHandler PropertyChanged;


        bool _useMetric;
        public bool UseMetric
        {
            get { return _useMetric; }
            // The setter is private, so UseMetric changes only through OnUseMetricChanged; the
            // equality check keeps a repeated value from raising a notification.
            private set
            {
                if (_useMetric == value)
                {
                    return;
                }
                _useMetric = value;
                RaisePropertyChanged();
            }
        }


        const string NameSpacePrefix = "DalleVik.Portable.Pages.";
        public static T ResolveViewModel<T>(object parameter = null) where T : ViewModelBase
        {
            var viewModel = TinyIoCContainer.Current.Resolve<T>();
            viewModel.Parameter = parameter;

            // OnNavigatedTo is started but not awaited, so the view model is returned before its
            // loading finishes; callers that need that work done should await OnNavigatedToStatus.
            // The continuation passes the finished task to
            // PageModelBase.OnNavigatedToExceptionCheck and is handed to Forget instead of being
            // awaited.
            viewModel.OnNavigatedToStatus = viewModel.OnNavigatedTo(parameter);
            viewModel.OnNavigatedToStatus.ContinueWith(completed => PageModelBase.OnNavigatedToExceptionCheck(completed)).Forget();

            return viewModel;
        }
        public virtual async Task OnNavigatedTo(object parameter)
        {
            // Task.Delay(0) returns an already completed task, so the default implementation
            // finishes at once.
            await Task.Delay(0);
        }

        object _parameter;
        public object Parameter
        {
            get { return _parameter; }
            internal set
            {
                // The static object.Equals accepts null on either side and uses the value's own
                // Equals override, so an equal parameter raises no notification.
                if (Equals(_parameter, value))
                {
                    return;
                }
                _parameter = value;
                RaisePropertyChanged();
            }
        }

        CommandEx _doneCommand;
        public CommandEx DoneCommand
        {
            get { return _doneCommand; }
            protected set
            {
                if (_doneCommand == value)
                {
                    return;
                }
                _doneCommand = value;
                RaisePropertyChanged();
            }
        }


        Task _onNavigatedToStatus;
        public Task OnNavigatedToStatus
        {
            get { return _onNavigatedToStatus; }
            set
            {
                if (_onNavigatedToStatus == value)
                {
                    return;
                }
                _onNavigatedToStatus = value;
                RaisePropertyChanged();
            }
        }
        


        public View ResolveToView()
        {
            return ResolveToView(this.GetType(), this);
        }

        IUserDialogs _dialogService;
        protected IUserDialogs DialogService
        {
            get { return _dialogService; }
            private set
            {
                if (_dialogService == value)
                {
                    return;
                }
                _dialogService = value;
                RaisePropertyChanged();
            }
        }

        List<string> _unitDependentProperties;
        protected List<string> UnitDependentProperties
        {
            get { return _unitDependentProperties; }
            private set
            {
                if (_unitDependentProperties == value)
                {
                    return;
                }
                _unitDependentProperties = value;
                RaisePropertyChanged();
            }
        }


        static View ResolveToView(Type viewModelType, ViewModelBase viewModel)
        {
            // Removes every "Model" in the type name, so a view model named "XPageModel" maps to
            // the view "DalleVik.Portable.Pages.XPage". Type.GetType with a bare name only
            // searches the calling assembly and mscorlib.
            var viewTypeName = viewModelType.Name.Replace("Model", string.Empty);
            var viewType = Type.GetType(NameSpacePrefix + viewTypeName);
            try
            {
                // The page is resolved with a named argument "viewModel", so the page's
                // constructor needs a parameter of that name; BindingContext is still set here.
                var view = (View)TinyIoCContainer.Current.Resolve(viewType, new NamedParameterOverloads { { "viewModel", viewModel } });
                view.BindingContext = viewModel;
                return view;
            }
            catch (TinyIoCResolutionException ex)
            {
                // Only this one nested InvalidOperationException is swallowed; every other
                // resolution failure is rethrown unchanged.
                var xamarinFormsInitEx = ex.InnerException;

                // this is thrown on design surface, so prevent app crash and return no view
                if (xamarinFormsInitEx != null &&
                    xamarinFormsInitEx.InnerException is System.InvalidOperationException &&
                    xamarinFormsInitEx.InnerException.Message.Contains("Xamarin.Forms.Init"))
                {
                    return null;
                }
                throw;
            }
        }

        protected virtual async Task HandleDone()
        {            
            await Task.Delay(0);
        }

        /// <summary>
        /// The lambda's body must be a member access such as () =&gt; UseMetric; any other body
        /// makes the cast throw InvalidCastException.
        /// </summary>
        protected void RaisePropertyChanged<T>(System.Linq.Expressions.Expression<Func<T>> property) => RaisePropertyChanged(((System.Linq.Expressions.MemberExpression)property.Body).Member.Name);

        protected void RaisePropertyChanged([CallerMemberName]string propertyName = null)
        {
            // Copying the event to a local means a handler that unsubscribes between the null
            // check and the call cannot make the call hit null.
            var propertyChanged = PropertyChanged;
            if (propertyChanged != null)
            {
                try
                {
                    propertyChanged(this, new PropertyChangedEventArgs(propertyName));
                }
                catch (InvalidOperationException ex) when (ex.Message.Contains("Xamarin.Forms.Init"))
                {
                    // this can happen for PageModel in design mode -- prevent it from crashing
                }
            }
        }

        void OnUseMetricChanged(UseMetricChangedMessage message)
        {
            UseMetric = message.UseMetric;

            // Example: if a subclass has added "Distance" to the list, a message with UseMetric
            // true sets the flag and then raises PropertyChanged for "Distance", so bound text can
            // refresh in the new unit.
            foreach (var property in UnitDependentProperties)
                RaisePropertyChanged(property);
        }

        protected void NavigateToExternalUri(string uri)
        {
            if (!uri.StartsWith("http://")
                && !uri.StartsWith("https://")
                && !uri.StartsWith("tel:")
                && !uri.StartsWith("geo:"))
            {
                uri = "http://" + uri;
            }
            Device.OpenUri(new Uri(uri));
        }
    }
}
