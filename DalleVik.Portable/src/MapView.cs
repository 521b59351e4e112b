/*
 * Xamarin.Forms view that holds what a map renderer works with: three bindable ICommand properties
 * for annotation selection, single tap and long tap, an IMapOperations object, the Configuration
 * given to the constructor, and camera constants. Each setter ignores an unchanged value.
 * Otherwise it stores the value and raises PropertyChanged with the property's name. The bindable
 * properties are created once in the static constructor, before any instance exists.
 */
using System.Windows.Input;
using Xamarin.Forms;
using DalleVik.Portable.Models;
using DalleVik.Portable.Services;
using Splat;

namespace DalleVik.Portable
{
    public class MapView : ContentView, IEnableLogger
    {
        public const float CameraCenter = 0.3f;
        public const float CameraTilt = 10.25f;
        public const float CameraDistance = 105f;
        public const float DefaultFollowZoomLevel = 14f;
        /// <summary>
        /// Backing BindableProperty objects, assigned in the static constructor and exposed through
        /// read-only static properties.
        /// </summary>
        static readonly BindableProperty annotationSelectedCommandProperty;
        static readonly BindableProperty singleTapCommandProperty;
        static readonly BindableProperty longTapCommandProperty;
        IMapOperations mapOperations;
        Configuration configuration;

        public MapView (Configuration configuration)
        {
            this.Log().Debug("Map view created.");
            Configuration = configuration;
        }

        public static BindableProperty AnnotationSelectedCommandProperty {
            get
            {
                return annotationSelectedCommandProperty;
            }
        }

        public static BindableProperty SingleTapCommandProperty {
            get
            {
                return singleTapCommandProperty;
            }
        }

        public static BindableProperty LongTapCommandProperty {
            get
            {
                return longTapCommandProperty;
            }
        }

        /// <summary>
        /// Kept in the bindable property store rather than a field, so data binding can set it.
        /// This class only stores the command.
        /// </summary>
        public ICommand AnnotationSelectedCommand
        {
            get { return (ICommand)GetValue(AnnotationSelectedCommandProperty); }
            set
            {
                // Compares references, so setting the same command instance again raises nothing.
                // The other two command setters work the same way.
                if (AnnotationSelectedCommand == value)
                {
                    return;
                }
                SetValue(AnnotationSelectedCommandProperty, value);
                OnPropertyChanged("AnnotationSelectedCommand");
            }
        }

        public ICommand SingleTapCommand
        {
            get { return (ICommand)GetValue(SingleTapCommandProperty); }
            set
            {
                if (SingleTapCommand == value)
                {
                    return;
                }
                SetValue(SingleTapCommandProperty, value);
                OnPropertyChanged("SingleTapCommand");
            }
        }

        public ICommand LongTapCommand
        {
            get { return (ICommand)GetValue(LongTapCommandProperty); }
            set
            {
                if (LongTapCommand == value)
                {
                    return;
                }
                SetValue(LongTapCommandProperty, value);
                OnPropertyChanged("LongTapCommand");
            }
        }

        /// <summary>
        /// A plain field-backed property, not bindable, that callers may replace at any time. The
        /// guard compares references.
        /// </summary>
        public IMapOperations MapOperations {
            get
            {
                return mapOperations;
            }
            set
            {
                if (mapOperations == value) { 
                    return;
                }
                mapOperations = value;
                OnPropertyChanged("MapOperations");
            }
        }

        public Configuration Configuration {
            get
            {
                return configuration;
            }
            // The setter is private, so only the constructor assigns the configuration and it
            // stays the same for the view's life.
            private set
            {
                if (configuration == value) { 
                    return;
                }
                configuration = value;
                OnPropertyChanged("Configuration");
            }
        }

        #region Overriden Methods

        protected override SizeRequest OnSizeRequest (double widthConstraint, double heightConstraint)
        {
            // Ignores both constraints and always reports 40 by 40 as the requested size. The
            // parent layout decides the final bounds.
            return new SizeRequest (new Size (40, 40));
        }

        static MapView ()
        {
            // The generic Create takes the property name from the getter expression. Each default
            // is null, so the commands are unset until bound or assigned.
            annotationSelectedCommandProperty = BindableProperty.Create<MapView, ICommand>(ctrl => ctrl.AnnotationSelectedCommand, default(ICommand));
            singleTapCommandProperty = BindableProperty.Create<MapView, ICommand> (ctrl => ctrl.SingleTapCommand, default(ICommand));
            longTapCommandProperty = BindableProperty.Create<MapView, ICommand> (ctrl => ctrl.LongTapCommand, default(ICommand));
        }
        #endregion
    }
}
