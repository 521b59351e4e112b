/*
 * Builds the profiler screen in code each time the page appears, and binds its controls to
 * page-model properties by name. A three-column grid holds an enable label and switch in row 0,
 * three command buttons in row 1, a bound header in row 2 and a log editor filling the rest. The
 * property bindings resolve against the page's BindingContext. The buttons take their commands
 * directly from the injected page model.
 */
using DalleVik.Portable.Controls;
using DalleVik.Portable.PageModels;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace DalleVik.Portable.Pages
{
    public class AppProfilerPage : PageBase
    {
        /// <summary>
        /// Read only for the three button commands; the SetBinding calls below resolve against
        /// BindingContext, not this field.
        /// </summary>
        private AppProfilerPageModel pageModel;
        public AppProfilerPage(AppProfilerPageModel pageModel)
        {
            this.pageModel = pageModel;
        }

        protected override void OnAppearing()
        {
            // The whole layout is rebuilt and Content replaced on every appearance, so controls
            // never carry over between visits.
            base.OnAppearing();

            this.Title = "In-App Profiler";

            var grid = new Grid()
            {
                Margin = new Thickness(3, 5, 3, 0),
                RowDefinitions = new RowDefinitionCollection()
                    { new RowDefinition() { Height = GridLength.Auto },
                        new RowDefinition() { Height = GridLength.Auto },
                        new RowDefinition() { Height = GridLength.Auto },
                        new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) } },
                ColumnDefinitions = new ColumnDefinitionCollection()
                    { new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) },
                        new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) },
                        new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) } }
            };

            Label enableProfilingLabel = new Label()
            {
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalTextAlignment = TextAlignment.Start,
                Text = "Enable Profiling",
                FontAttributes = FontAttributes.Bold,
            };
            // The literal Text above shows only until this binding supplies EnableProfilingText.
            enableProfilingLabel.SetBinding(Label.TextProperty, nameof(AppProfilerPageModel.EnableProfilingText));

            var toggleButton = new SkuSwitch()
            {
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center
            };

            // TwoWay, so flipping the switch writes IsProfilingEnabled back to the model as well
            // as reflecting it.
            toggleButton.SetBinding(Switch.IsToggledProperty, nameof(AppProfilerPageModel.IsProfilingEnabled), BindingMode.TwoWay);

            Button objCountsButton = new Button()
            {
                Text = "Objects",
                Command = pageModel.ShowObjCounts
            };
            Button methodsCallButton = new Button()
            {
                Text = "Methods",
                Command = pageModel.ShowMethodExecution
            };
            Button networkCallsButton = new Button()
            {
                Text = "Network",
                Command = pageModel.ShowNetworkTraffic
            };
            // Add(view, left, right, top, bottom): the label spans columns 0–1 and the switch
            // columns 1–2 of row 0, sharing column 1; the label starts left and the switch aligns
            // to the end.
            grid.Children.Add(enableProfilingLabel, 0, 2, 0, 1);
            grid.Children.Add(toggleButton, 1, 3, 0, 1);
            // Add(view, column, row): one button per column in row 1.
            grid.Children.Add(objCountsButton, 0, 1);
            grid.Children.Add(methodsCallButton, 1, 1);
            grid.Children.Add(networkCallsButton, 2, 1);

            Label logHeaderText = new Label();
            logHeaderText.SetBinding(Label.TextProperty, nameof(AppProfilerPageModel.HeaderText));

            grid.Children.Add(logHeaderText, 0, 3, 2, 3);

            Editor logEditor = new Editor()
            {
                FontSize = 8
            };

            logEditor.SetBinding(Editor.TextProperty, nameof(AppProfilerPageModel.ProfileText));

            // Row 3 is the only star-height row, so the editor takes all remaining vertical space.
            grid.Children.Add(logEditor, 0, 3, 3, 4);

            Content = grid;


        }
    }
}
