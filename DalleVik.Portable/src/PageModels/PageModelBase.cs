/*
 * Base class for page models that creates pages from their models and moves between them.
 * Navigation resolves the target model from the TinyIoC container, starts its OnNavigatedTo task
 * at once, then resolves the matching page by naming convention and binds it to the model. The new
 * model is then linked to the one that pushed it and to the push parameter. GoBack later uses that
 * link to re-run the earlier model's OnNavigatedTo with Back mode before popping. Every instance
 * also listens for UseMetricChangedMessage and re-raises change notifications for the property
 * names its subclass registers as unit dependent.
 */
#region Using statements

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

using Acr.UserDialogs;

using DalleVik.Portable.Pages;
using DalleVik.Portable.Services;

using Splat;

using TinyIoC;

using Xamarin.Forms;

using Task = System.Threading.Tasks.Task;

#endregion


namespace DalleVik.Portable.PageModels
{
	/// <summary>
	/// Base class for all presentation models
	/// </summary>
	public abstract partial class PageModelBase : INotifyPropertyChanged, IMessenger, IEnableLogger
	{
		/// <summary>
		/// Set once per instance, so two live instances of the same model type still have different
		/// values.
		/// </summary>
		public Guid PageInstanceId { get; } = Guid.NewGuid();


		#region Properties
		private const string NameSpacePrefix = "DalleVik.Portable.Pages."; // string prefix for 'ResolveToPage' method used to resolve a page by model type.

        /// <summary>
        /// To be able to wait for completion of the OnPageNavigatedTo call, we need to have a public Task property.
        /// Setting this property fires off the RaisePropertyChanged and thus sets off updating 
        /// any GUI related parts.
        /// </summary>
        public Task OnNavigatedToStatus
        {
            get { return this.onNavigatedToStatus; }
            protected set
            {
                if (this.onNavigatedToStatus == value)
                    return;

                this.onNavigatedToStatus = value;
                // RefreshPageModel is raised as well so that bindings re-read the command after a
                // new navigation task has been stored.
                this.RaisePropertyChanged("RefreshPageModel");
                this.RaisePropertyChanged("OnNavigatedToStatus");
            }
        }
        [DebuggerBrowsable(DebuggerBrowsableState.Never)] private Task onNavigatedToStatus;


	    public Task OnNavigatingFromStatus
	    {
            get { return this.onNavigatingFromStatus; }
	        protected set
	        {
                // Reference comparison, so assigning the same Task instance again raises nothing.
                if (this.onNavigatingFromStatus == value)
	                return;

                this.onNavigatingFromStatus = value;
                this.RaisePropertyChanged("OnNavigatingFromStatus");
	        }
	    }
	    [DebuggerBrowsable(DebuggerBrowsableState.Never)] private Task onNavigatingFromStatus;


		public bool UseMetric
		{
		    get { return this.useMetric; }
		    private set
		    {
                if (this.useMetric == value)
		            return;

                this.useMetric = value;
                this.RaisePropertyChanged("UseMetric");
		    }
		}
        [DebuggerBrowsable(DebuggerBrowsableState.Never)] private bool useMetric;


        // This command can be used to refresh the PageModel after app update
		public Command RefreshPageModel
        {
            get
            {
                // Each get builds a new Command. Running it calls OnNavigatedTo again with InPlace
                // mode and the arguments this model was pushed with. Those arguments are null for
                // models that were not created through PreparePush.
                return new Command(() =>
                {
                    this.OnNavigatedToStatus = this.OnNavigatedTo(new PageModelNavigationEventArgs(this.PreviousPageModelArguments, PageModelNavigationMode.InPlace, this.GetType()));
                    // Matches the one-argument overload of OnNavigatedToExceptionCheck, so a
                    // faulted refresh is logged and shown in an alert.
                    this.OnNavigatedToStatus.ContinueWith(OnNavigatedToExceptionCheck).Forget();
                });
            }
        }

        // PROPERTIES THAT NOTIFIES ON CHANGE -----

        // list of variable where change is needed if unit has changed between metric or imperial:
        protected List<string> UnitDependentProperties
        {
            // Subclasses add property names to this list. OnUseMetricChanged raises
            // PropertyChanged for each name, so a name with a typo silently updates nothing.
            get { return this.unitDependentProperties; }
            private set
            {
                if (this.unitDependentProperties == value)
                    return;

                this.unitDependentProperties = value;
                this.RaisePropertyChanged("UnitDependentProperties");
            }
        }
        [DebuggerBrowsable(DebuggerBrowsableState.Never)] private List<string> unitDependentProperties;


        protected PageModelBase PreviousPageModel // Previous PageModel
        {
            get { return this.previousPageModel; }
            private set
            {
                if (this.previousPageModel == value)
                    return;

                this.previousPageModel = value;
                // Set only by PreparePush, and always to the model whose NavigateTo or
                // NavigateToModal created this one.
                this.RaisePropertyChanged("PreviousPageModel");
            }
        }
        [DebuggerBrowsable(DebuggerBrowsableState.Never)] private PageModelBase previousPageModel;


        protected Page Page // Owning page
        {
            get { return this.page; }
            private set
            {
                if (this.page == value)
                    return;

                this.page = value;
                this.RaisePropertyChanged("Page");
            }
        }
        [DebuggerBrowsable(DebuggerBrowsableState.Never)] private Page page;


	    protected object PreviousPageModelArguments // Argument used to create this PageModel
        {
            get { return this.previousPageModelArguments; }
            private set
            {
                if (Equals(this.previousPageModelArguments, value))
                    return;

                this.previousPageModelArguments = value;
                // RefreshPageModel is raised here too because the command it returns replays these
                // arguments.
                this.RaisePropertyChanged("RefreshPageModel");
                this.RaisePropertyChanged("PreviousPageModelArguments");
            }
        }
        [DebuggerBrowsable(DebuggerBrowsableState.Never)] private object previousPageModelArguments;


        protected IUserDialogs DialogService
        {
            get { return this.dialogService; }
            private set
            {
                if (this.dialogService == value)
                    return;

                this.dialogService = value;
                this.RaisePropertyChanged("DialogService");
            }
        }
        [DebuggerBrowsable(DebuggerBrowsableState.Never)] private IUserDialogs dialogService;

        #endregion



        #region Construction

        protected PageModelBase()
        {
			// Resolved once per instance when the model is built, so the container must already
			// have an IUserDialogs registration by then.
			DialogService = TinyIoCContainer.Current.Resolve<IUserDialogs>();
			UnitDependentProperties = new List<string>();

            this.Log().Info("SUBSCRIBE");
            // Runs during construction, so every model receives metric or imperial changes from
            // the moment TinyIoC creates it.
            this.SubscribeOnMainThread<UseMetricChangedMessage>(OnUseMetricChanged);
        }

        #endregion


        #region Command and Code Navigation Methods

        public static Page ResolveToPage<T>() where T : PageModelBase
        {
            // The object cast picks the public overload that takes a parameter over the private
            // one that takes a PageModelBase. A null parameter then reaches OnNavigatedTo.
            return ResolveToPage<T>((object)null);
        }

        public static Page ResolveToPage<T>(object parameter) where T : PageModelBase
        {
            var pageModel = ResolvePageModel<T>(parameter);
            return ResolveToPage<T>(pageModel);
        }

        public static Page ResolveToPage<T>(object parameter, out T createdPageModel) where T : PageModelBase
        {
            var pageModel = ResolvePageModel<T>(parameter);
            // The cast cannot fail because ResolvePageModel<T> resolved T itself.
            createdPageModel = (T)pageModel;
            return ResolveToPage<T>(pageModel);
        }

        public static Page ResolveToPage(Type pageModelType, object parameter)
        {
            var pageModel = ResolvePageModel(pageModelType, parameter);
            return ResolveToPage(pageModelType, pageModel);
        }

        public static Type ResolveToPageType (Type pageModelType)
        {
            // Replace strips every "Model" in the name, not only the suffix. For example,
            // "RideDetailsPageModel" becomes "DalleVik.Portable.Pages.RideDetailsPage".
            // Type.GetType with a name that has no assembly looks only in the calling assembly and
            // mscorlib, and returns null when nothing matches.
            var pageModelName = pageModelType.Name.Replace("Model", string.Empty);
            return Type.GetType(NameSpacePrefix + pageModelName);
        }

        /// <summary>
        /// Adds a warning naming the model type, then does the same logging and alert as the
        /// one-argument overload.
        /// </summary>
        public static void OnNavigatedToExceptionCheck(Task complete, Type viewModelType)
        {
            if (complete.Exception != null)
                LogHost.Default.Warn($"OnNavigatedTo of {viewModelType?.Name} failed");
            OnNavigatedToExceptionCheck(complete);
        }

        public static void OnNavigatedToExceptionCheck(Task complete)
        {
            if (complete.Exception == null)
                return;

            // GetBaseException unwraps the AggregateException from the task down to the innermost
            // exception, so the alert shows the underlying error message.
            var baseException = complete.Exception.GetBaseException();

            LogHost.Default.Error(baseException, "OnNavigatedTo exception");
            var service = TinyIoCContainer.Current.Resolve<IUserDialogs>();
            service.Alert("OnNavigatedTo exception: " + baseException.Message, "Error", null);
        }

        protected Task NavigateToExternalUri(string uri)
        {
            // Throws UriFormatException for a string that is not an absolute URI, before any task
            // is returned.
            Device.OpenUri(new Uri(uri));
            return Task.CompletedTask;
        }

        protected Task NavigateTo<T>() where T : PageModelBase
        {
            return NavigateTo<T>(null);
        }

        protected Task NavigateTo<T>(object parameter) where T : PageModelBase
        {
            Page page;
            // PreparePush has already started the new model's OnNavigatedTo here, so that task may
            // still be running when the page is pushed.
            var pageModel = PreparePush<T>(parameter, out page);
            // Because of CallerMemberName, the analytics message carries the action name
            // "NavigateTo" here and "NavigateToModal" in the modal variant.
            this.InvokeAnalyticsMessage(pageModel);
            this.RootNavigation.PushPage(page, pageModel);
            // The push is started synchronously and the returned task is already complete, so
            // awaiting it does not wait for the page transition.
            return Task.CompletedTask;
        }

        protected Task NavigateToModal<T>(bool requireNavigation = false) where T : PageModelBase
        {
            return NavigateToModal<T>(null, requireNavigation);
        }

        public Task NavigateToModal<T>(object parameter) where T : PageModelBase
        {
            return NavigateToModal<T>(parameter, false);
        }

        protected Task NavigateToModal<T>(object parameter, bool requireNavigation) where T : PageModelBase
        {
            Page page;
            var pageModel = PreparePush<T>(parameter, out page);
            this.InvokeAnalyticsMessage(pageModel);
            this.RootNavigation.PushModalPage(page, pageModel, requireNavigation);
            return Task.CompletedTask;
        }

        protected async Task GoBack(bool commandBypassed = false, bool animated = true)
        {
            // OnNavigatingFrom is awaited in full before anything else, so a subclass can finish
            // saving state before the earlier model is told it is visible again.
            this.OnNavigatingFromStatus = this.OnNavigatingFrom(PageModelNavigationMode.Back);
            await this.OnNavigatingFromStatus;

            if (this.PreviousPageModel != null) // Simple fix for the back bug
            {
                // The earlier model receives this model's push arguments, Back mode and this
                // model's type as the source. The resulting task is stored on this model, not on
                // the earlier one.
                this.OnNavigatedToStatus = this.PreviousPageModel.OnNavigatedTo(new PageModelNavigationEventArgs(this.PreviousPageModelArguments, PageModelNavigationMode.Back, this.GetType()));
                this.OnNavigatedToStatus.ContinueWith(OnNavigatedToExceptionCheck).Forget();
            }

            // Normally the page is popped explicitly. When commandBypassed is true the pop is left
            // to the root navigation's handling of the OS back action.
            if (!commandBypassed)
                this.RootNavigation.PopPage(animated);

            else
                this.RootNavigation.HandleOSBackNavigation();

            this.Log().Info("UNSUBSCRIBE");
        }

        #endregion


        /// <summary>
        /// Static, so the value is shared by every page model. It holds a short type name such as
        /// "RideDetailsPageModel", not a full name.
        /// </summary>
        private static string currentPageModelType;

        public static void SetCurrentPageModelType(string pageModelType) => currentPageModelType = pageModelType;

        /// <summary>
        /// True only when the short type name equals the last value passed to
        /// SetCurrentPageModelType. Two model types with the same name in different namespaces
        /// would both match.
        /// </summary>
        protected bool IsCurrentPageModel => GetType().Name == currentPageModelType;

        #region INotifyPropertyChanged Implementation

        public event PropertyChangedEventHandler PropertyChanged;

        protected void RaisePropertyChanged([CallerMemberName] string propertyName = null)
        {
            // The delegate is copied to a local so an unsubscribe between the null check and the
            // call cannot cause a null reference.
            var handler = this.PropertyChanged;
            if (handler == null)
                return;

            try { handler.Invoke(this, new PropertyChangedEventArgs(propertyName)); }
            catch (InvalidOperationException exception)
            {
                // Notifications raised when Xamarin.Forms is not initialised are dropped. Any
                // other InvalidOperationException is rethrown unchanged.
                if (exception.Message.Contains("Xamarin.Forms.Init"))
                    return;

                throw;
            }
        }

        #endregion



        #region Life cycle events

        protected virtual async Task OnNavigatedTo(PageModelNavigationEventArgs navEventArgs)
        {
            // Task.Delay(0) returns a completed task, so this default completes synchronously and
            // never faults.
            await Task.Delay(0);
        }

        protected virtual async Task OnNavigatingFrom(PageModelNavigationMode navMode)
        {
            await Task.Delay(0);
        }

        public virtual Task OnNavigatingTo(object parameter) => Task.CompletedTask;

        public virtual Task OnNavigatingBackTo(object parameter) => Task.CompletedTask;

        public virtual Task OnLoading(object parameter = null) => Task.CompletedTask;

        public virtual Task OnAppearing() => Task.CompletedTask;

        public virtual Task OnDisappearing() => Task.CompletedTask;

        public virtual Task OnClosing() => Task.CompletedTask;

        #endregion


        #region Helper Methods

        public static PageModelBase ResolvePageModel<T>(object parameter = null, Type sourceType = null) where T : PageModelBase
        {
            // The container builds a new model each time unless T is registered as a singleton. In
            // that case the same instance gets OnNavigatedTo again.
            var pageModel = (PageModelBase)TinyIoCContainer.Current.Resolve<T>();
            // Starts OnNavigatedTo before the caller sets PreviousPageModel or Page, so an
            // override must not depend on those properties during its synchronous part.
            pageModel.OnNavigatedToStatus = pageModel.OnNavigatedTo(new PageModelNavigationEventArgs(parameter, PageModelNavigationMode.Forward, sourceType));
            pageModel.OnNavigatedToStatus.ContinueWith(OnNavigatedToExceptionCheck).Forget();
            return pageModel;
        }

        private static PageModelBase ResolvePageModel(Type pageModelType, object parameter, Type sourceType = null)
        {
            // Unlike the generic overload, this uses as, so a type that is not a PageModelBase
            // yields null before OnNavigatedTo is called.
            var pageModel = TinyIoCContainer.Current.Resolve(pageModelType) as PageModelBase;
            pageModel.OnNavigatedToStatus = pageModel.OnNavigatedTo(new PageModelNavigationEventArgs(parameter, PageModelNavigationMode.Forward, sourceType));
            pageModel.OnNavigatedToStatus.ContinueWith(OnNavigatedToExceptionCheck).Forget();
            return pageModel;
        }

        private static Page ResolveToPage<T>(PageModelBase pageModel) where T : PageModelBase
        {
            return ResolveToPage(typeof(T), pageModel);
        }

        private static Page ResolveToPage(Type pageModelType, PageModelBase pageModel)
        {
            // For a model type named "SettingsPageModel" this looks up
            // "DalleVik.Portable.Pages.SettingsPage".
            var pageType = ResolveToPageType(pageModelType);

            try
            {
                // The named override passes the model to a page constructor parameter called
                // "pageModel". BindingContext is also assigned afterwards, so bindings work
                // whatever the constructor does with it.
                var page = (Page)TinyIoCContainer.Current.Resolve(pageType, new NamedParameterOverloads { { "pageModel", pageModel } });
                page.BindingContext = pageModel;
                return page;
            }
            catch (TinyIoCResolutionException exception)
            {
                var realException = exception.InnerException;

                // In the base task library there is a edge check to see if Xamarin.Forms has been initialized.
                // However - the 'GetType' call used to list all classes within assembly gets confused by the 'IDataTemplate' interface and that rises an exception.
                if (realException.InnerException is InvalidOperationException && realException.InnerException.Message.Contains("Xamarin.Forms.Init"))
                    return null;

                // Otherwise crash the app
                throw;
            }
        }

        private void InvokeAnalyticsMessage (PageModelBase pageModel, [CallerMemberName] string actionName = null)
        {
            // Sends on the Xamarin.Forms MessagingCenter, so only subscribers registered for
            // AnalyticsTrackedMessage with the same message name receive it.
            MessagingCenter.Send(new AnalyticsTrackedMessage(pageModel, actionName), string.Empty);
        }

        private PageModelBase PreparePush<T>(object parameter, out Page page) where T : PageModelBase
        {
            // Passing this.GetType() as the source type lets the new model's OnNavigatedTo know
            // which model type pushed it.
            var pageModel = ResolvePageModel<T>(parameter, this.GetType());

            page = ResolveToPage<T>(pageModel);
            // These links are set after the page is built, so GoBack on the new model can later
            // notify this model and replay the parameter.
            pageModel.PreviousPageModel = this;
            pageModel.PreviousPageModelArguments = parameter;
            pageModel.Page = page;

            return pageModel;
        }

        #endregion



        #region Services

        private IRootNavigation RootNavigation
        {
            // Resolved again on each access rather than cached, so it uses whatever
            // IRootNavigation is registered when navigation happens.
            get { return TinyIoCContainer.Current.Resolve<IRootNavigation>(); }
        }

        #endregion


        #region Messages

        private void OnUseMetricChanged(UseMetricChangedMessage message)
        {
            // UseMetric is set before the loop, so getters re-read in response to the
            // notifications already see the new unit. An unchanged value still re-raises every
            // registered name.
            this.UseMetric = message.UseMetric;

            foreach (var property in this.UnitDependentProperties)
                this.RaisePropertyChanged(property);
        }

        #endregion

    }
}
