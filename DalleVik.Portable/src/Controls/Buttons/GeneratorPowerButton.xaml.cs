/*
 * Shows a generator's power state as an image and a label, and keeps them current by listening to
 * the bound object's change notifications. When Generator changes, the static callback detaches
 * from the old object, shows or hides the button, and attaches to the new one. Each relevant
 * notification then re-runs SetButtonProperties, which applies all view changes on the main
 * thread. While the generator is powering up or down, a loop that is not awaited spins the image
 * until the shared cancellation source is cancelled by a later update.
 */
using System;
using System.Threading.Tasks;
using DalleVik.Portable.Controls.Buttons;
using DalleVik.Portable.Extensions;
using DalleVik.Portable.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DalleVik.Portable.Controls.Buttons
{
    [XamlCompilation (XamlCompilationOptions.Compile)]
    public partial class GeneratorPowerButton
    {
        private readonly IThreadInvocationHelper threadHelper;

        /// <summary>
        /// Shared across updates. Every state change cancels it to stop a running spin, and only
        /// the powering states replace it with a fresh source.
        /// </summary>
        private System.Threading.CancellationTokenSource powerButtonRotationCancellationSource;

        /// <summary>
        /// The callback runs whenever the value changes through SetValue or a binding, including
        /// changes that bypass the CLR setter below.
        /// </summary>
        public static readonly BindableProperty GeneratorProperty =
            BindableProperty.Create(nameof(Generator), typeof(IGarageable), typeof(GeneratorPowerButton), propertyChanged: HandleGeneratorPropertyChanged);
        public IGarageable Generator
        {
            get { return (IGarageable)GetValue(GeneratorProperty); }
            set
            {
                // Returns early on an equal value, so no extra change notification is raised.
                if (object.Equals(Generator, value))
                    return;

                SetValue(GeneratorProperty, value);
                OnPropertyChanged(nameof(Generator));
            }
        }

        public static readonly BindableProperty TappedCommandProperty = 
            BindableProperty.Create(nameof(TappedCommand), typeof(CommandEx), typeof(GeneratorPowerButton));
        public CommandEx TappedCommand
        {
            get { return (CommandEx)GetValue(TappedCommandProperty); }
            set
            {
                if (object.Equals(TappedCommand, value))
                    return;

                SetValue(TappedCommandProperty, value);
                OnPropertyChanged(nameof(TappedCommand));
            }
        }

        public GeneratorPowerButton()
        {
            InitializeComponent();

            // Resolved once here; SetButtonProperties needs it before any update can reach the
            // view.
            threadHelper = AppIoC.Resolve<IThreadInvocationHelper>();
        }

        protected static void HandleGeneratorPropertyChanged(object sender, object oldValue, object newValue)
        {
            var currentButton = (GeneratorPowerButton)sender;

            // Detaching from the old value first means a replaced generator can no longer drive
            // this button.
            if (oldValue is System.ComponentModel.INotifyPropertyChanged oldNewValueAsINotifyPropertyChanged)
                oldNewValueAsINotifyPropertyChanged.PropertyChanged -= currentButton.HandlePropertyChanged_GeneratorPowerStatusAndIsConnected;

            // Only the concrete Generator type makes the button visible. Null or any other
            // IGarageable hides it and clears the image and label.
            if (newValue is Generator generator)
            {
                currentButton.IsVisible = true;
                currentButton.SetButtonProperties(generator);
            }
            else
            {
                currentButton.IsVisible = false;
                currentButton.SetButtonProperties(null);
            }

            // A hidden button subscribes to nothing, so it ignores changes until a Generator is
            // assigned.
            if (!currentButton.IsVisible)
                return;

            if (newValue is System.ComponentModel.INotifyPropertyChanged newValueAsINotifyPropertyChanged)
                newValueAsINotifyPropertyChanged.PropertyChanged += currentButton.HandlePropertyChanged_GeneratorPowerStatusAndIsConnected;
        }

        protected void HandlePropertyChanged_GeneratorPowerStatusAndIsConnected(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Changes to other properties are ignored, since only these two affect the display.
            if (e.PropertyName != nameof(Models.Generator.PowerStatus) && e.PropertyName != nameof(Models.Generator.IsConnected) )
                return;

            if (sender is Generator generator)
                SetButtonProperties(generator);
        }

        protected void SetButtonProperties(Generator generator)
        {
            // Notifications may arrive off the UI thread, so every view change is dispatched to
            // the main thread. The returned task is not awaited.
            threadHelper.InvokeOnMainThreadAsync(async () =>
            {
                if (generator is null)
                {
                    btnGeneratorPowerStatus.Source = string.Empty;
                    lblGeneratorPowerStatus.Text = string.Empty;
                    powerButtonRotationCancellationSource?.Cancel();
                }
                else
                {
                    // Unknown is shown the same as Off. A status not listed here leaves the image
                    // and label as they were, apart from the connection handling below.
                    switch (generator.PowerStatus)
                    {
                        case PowerStatusValue.On:
                            powerButtonRotationCancellationSource?.Cancel();

                            btnGeneratorPowerStatus.Source = "GenON.png";
                            lblGeneratorPowerStatus.Text = StringResources.OnText.ToUpper();

                            break;


                        case PowerStatusValue.Unknown:
                        case PowerStatusValue.Off:
                            powerButtonRotationCancellationSource?.Cancel();

                            btnGeneratorPowerStatus.Source = "GenOFF.png";
                            lblGeneratorPowerStatus.Text = StringResources.OffText.ToUpper();
                            break;

                        case PowerStatusValue.PoweringUp:
                        case PowerStatusValue.PoweringDown:
                            btnGeneratorPowerStatus.Source = "GenPoweringUp.png";
                            lblGeneratorPowerStatus.Text = string.Empty;

                            // The previous spin is cancelled before a new one starts, so two loops
                            // never rotate the same image.
                            powerButtonRotationCancellationSource?.Cancel();
                            powerButtonRotationCancellationSource = new System.Threading.CancellationTokenSource();

                            // The spin runs until a later update cancels the token; it is not
                            // awaited, so the IsConnected handling below runs straight away.
                            _ = RotateElement(btnGeneratorPowerStatus, powerButtonRotationCancellationSource.Token);

                            break;

                    }

                    // Connection state is applied after the switch and overrides it. A
                    // disconnected generator gets the disabled image and an empty label whatever
                    // its power status, and any spin just started is cancelled.
                    if (generator.IsConnected)
                    {
                        btnGeneratorPowerStatus.IsEnabled = true;
                    }
                    else
                    {
                        btnGeneratorPowerStatus.IsEnabled = false;
                        powerButtonRotationCancellationSource?.Cancel();

                        btnGeneratorPowerStatus.Source = "GenDisabled.png";
                        lblGeneratorPowerStatus.Text = string.Empty;
                    }
                }
            });
        }

        /// <summary>
        /// Turns the element 60 degrees every 200 ms, one full turn per 1.2 s. At 360 it is reset
        /// to 0 before adding, so the next value is 60. Cancellation is only checked between steps,
        /// so a stop can lag by up to 200 ms.
        /// </summary>
        private static async Task RotateElement(Xamarin.Forms.VisualElement element, System.Threading.CancellationToken cancellation)
        {
            while (!cancellation.IsCancellationRequested)
            {
                if (element.Rotation == 360)
                    element.Rotation = 0;

                element.Rotation += 60;
                await Task.Delay(200);
            }

            // Leaves the element upright once spinning stops.
            element.Rotation = 0;
        }
    }
}
