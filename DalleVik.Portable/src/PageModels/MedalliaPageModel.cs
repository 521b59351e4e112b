/*
 * Backs a page for trying survey forms. One command shows the generic form; the other either shows
 * the intercept form directly or only sets two custom parameters, depending on IgnoreParamRules.
 * Errors that ShowForm reports are shown as an alert through the dialog service.
 */
using Acr.UserDialogs;
using DalleVik.Portable.Services.Medallia;

namespace DalleVik.Portable.PageModels
{
    public class MedalliaPageModel : PageModelBase
    {
        private readonly IMedalliaService medalliaService;
        private readonly IUserDialogs dialogService;

        public MedalliaPageModel(IMedalliaService medalliaService,IUserDialogs dialogService)
        {
            this.medalliaService = medalliaService;
            this.dialogService = dialogService;
        }

        private bool isTracking;
        public bool IsTracking
        {
            get => isTracking;
            set
            {
                if (isTracking == value)
                    return;

                isTracking = value;
                // TriggerInterceptSurvey is rebuilt on every read, so raising it lets bindings
                // pick up a command that uses the new value.
                RaisePropertyChanged(nameof(TriggerInterceptSurvey));
                RaisePropertyChanged();
            }
        }

        private bool ignoreParamRules;
        public bool IgnoreParamRules
        {
            get => ignoreParamRules;
            set
            {
                if (ignoreParamRules == value)
                    return;

                ignoreParamRules = value;
                RaisePropertyChanged(nameof(TriggerInterceptSurvey));
                RaisePropertyChanged();
            }
        }

        #region Buttons

        public CommandEx ShowGenericSurvey => new CommandEx(() => medalliaService.ShowForm(AppConfig.MedalliaGenericFormId, null, err => dialogService.Alert(err.Message)));

        public CommandEx TriggerInterceptSurvey => new CommandEx(() =>
        {
            // When IgnoreParamRules is false, no form is shown here. Only the tracking flag and
            // the app SKU as text are passed to the service, in that order.
            if (IgnoreParamRules)
                medalliaService.ShowForm(AppConfig.MedalliaInterceptFormId, null, err => dialogService.Alert(err.Message));
            else
            {
                medalliaService.SetCustomParameter(AppConfig.MedalliaTrackingParam,IsTracking);
                medalliaService.SetCustomParameter(AppConfig.MedalliaAppBrandParam,AppConfig.AppSku.ToString());
            }
        });

        #endregion
    }
}
