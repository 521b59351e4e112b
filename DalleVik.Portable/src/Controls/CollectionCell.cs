/*
 * Builds a list row for collection items: a grid with an optional selection checkbox and its
 * divider, a snapshot image with a circle icon drawn over it, and a name-and-date stack. In the
 * ORV build, when a page model is given, it also adds a divider and a send-to-vehicle button that
 * bind to that page model rather than to the row item. Grid columns are addressed by index, so the
 * two ORV columns appended after the base four become columns 4 and 5. With a page model, a
 * long-press effect carries the page model's commands. OnBindingContextChanged then supplies the
 * bound item as the command parameter.
 */
using Xamarin.Forms;
using System.Collections.ObjectModel;
using System;
using FFImageLoading.Forms;
using DalleVik.Portable.Controls;
using DalleVik.Portable.Models;
using DalleVik.Portable.Effects;
using DalleVik.Portable.Converters;
using DalleVik.Portable.PageModels;

namespace DalleVik.Portable.Controls
{
    /// <summary>
    /// T must be both a ModelBase and ISynchronizable; it types the parent page model and the
    /// name-and-date stack.
    /// </summary>
    public class CollectionCell<T> : ViewCell where T : ModelBase, Synchronizer2.ISynchronizable
    {
        /// <summary>
        /// Defaults to false. When true, OnBindingContextChanged skips setting the long-press and
        /// tap command parameters for the row.
        /// </summary>
        public static readonly BindableProperty DisableMultiSelectionProperty = BindableProperty.Create(nameof(DisableMultiSelection), typeof(bool), typeof(CollectionCell<T>), false, BindingMode.OneWay);

        Grid container;

        /// <summary>
        /// The root view of the cell. It is assigned once in the constructor, and the private
        /// setter raises a change only for a different instance.
        /// </summary>
        public Grid Container {
            get {
                return container;
            }
            private set {
                if (Equals(container, value)) {
                    return;
                }
                container = value;
                OnPropertyChanged(nameof(Container));
            }
        }

        /// <summary>
        /// These two fields are assigned only in CreateSendToVehicleButton, so they remain null
        /// unless the ORV button was built.
        /// </summary>
        TapGestureRecognizer sendToVehicleButtonTapGesture;
        CachedImage image;
        Image sendToVehicleImage;
        Checkbox checkbox;

        /// <summary>
        /// Passing a null page model means no send-to-vehicle button and no long-press effect; the
        /// checkbox is still bound because isUsedOutsideOfListView is false.
        /// </summary>
        public CollectionCell() : this(null) { }

        public CollectionCell(ItemListPageModelBase<T> parentPageModel, bool isUsedOutsideOfListView = false, bool useBottomBorder = true)
        {
            AutomationId = "collectionCell";
            // Column 0 is Auto for the checkbox, column 1 is a one-unit divider, column 2 is a
            // fixed 117 for the snapshot, and column 3 takes the rest. Row 0 holds content and row
            // 1 is a one-unit bottom border.
            Container = new Grid
            {
                ColumnDefinitions = new ColumnDefinitionCollection {
                    new ColumnDefinition {
                        Width = GridLength.Auto,
                    },
                    new ColumnDefinition {
                        Width = new GridLength(1, GridUnitType.Absolute)
                    },
                    new ColumnDefinition {
                        Width = new GridLength(117, GridUnitType.Absolute)
                    },
                    new ColumnDefinition {
                        Width = new GridLength(1, GridUnitType.Star)
                    }
                },
                RowDefinitions = new RowDefinitionCollection
                {
                    new RowDefinition { Height = new GridLength(1, GridUnitType.Star) },
                    new RowDefinition { Height = new GridLength(1, GridUnitType.Absolute) },
                },
                ColumnSpacing = 0,
                RowSpacing = 0,
                BackgroundColor = ColorPalette.White
            };

            // The ORV columns are added even when parentPageModel is null, in which case they stay
            // empty but still count toward the bottom border span.
            if (AppConfig.AppSku == AppSku.ORV)
            {
                Container.ColumnDefinitions.Add(
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Absolute) }
                    );
                Container.ColumnDefinitions.Add(
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) }
                    );
            }

            checkbox = ModelWithLocationViewCellsSharedUI.CreateCheckBox();
            checkbox.SetValue(AutomationProperties.IsInAccessibleTreeProperty, true);
            var checkboxBorderLine = ModelWithLocationViewCellsSharedUI.CreateCheckBoxBorderLine();

            // Hidden controls are never added to the grid, so the Auto column 0 has no content and
            // shrinks to zero while the absolute column 1 keeps its one unit.
            if (isUsedOutsideOfListView)
            {
                checkbox.IsVisible = false;
                checkboxBorderLine.IsVisible = false;
            }
            else
            {
                // These paths resolve against the row's binding context, which must expose
                // ShowCheckboxColumn, IsSelected and TModelBase.Guid. The automation id is the
                // Guid passed through the converter with "checkboxCollection" as parameter.
                checkbox.SetBinding(VisualElement.IsVisibleProperty, "ShowCheckboxColumn");
                checkbox.SetBinding(Checkbox.EnableCheckboxProperty, "IsSelected");
                checkbox.SetBinding(Element.AutomationIdProperty, new Binding("TModelBase.Guid", BindingMode.Default, new AutomationIdGuidConverter(), "checkboxCollection"));
                Container.Children.Add(checkbox, 0, 0);
                checkboxBorderLine.SetBinding(VisualElement.IsVisibleProperty, "ShowCheckboxColumn");
                Container.Children.Add(checkboxBorderLine, 1, 0);
            }

            image = ModelWithLocationViewCellsSharedUI.CreateSnapshotImage();
            // The placeholder image is used both when the binding fails and when the converter
            // yields null.
            var snapshotconvert = new Binding
            {
                Path = "TModelBase.Snapshots",
                Converter = new RidesTabSnapshotConverter(),
                FallbackValue = "IconPlaceholderMap.png",
                TargetNullValue = "IconPlaceholderMap.png"
            };

            image.SetBinding(CachedImage.SourceProperty, snapshotconvert);
            Container.Children.Add(image, 2, 0);

            // Added to the same cell as the snapshot and after it, so the icon draws on top of the
            // image.
            Container.Children.Add(ModelWithLocationViewCellsSharedUI.CreateCircleIcon("IconCollectionEmptyState.png", Color.White, ColorPalette.PrimaryAppColor, 20, 20, 0),2,0);

            Container.Children.Add(
                ModelWithLocationViewCellsSharedUI.CreateNameAndDateStack<T>(),
                3, 0
            );

            // Both the divider and the button read CanSyncToVehicle and SyncToVehicleCommand from
            // the page model, so they need one to exist.
            if (AppConfig.AppSku == AppSku.ORV && parentPageModel != null)
            {
                Container.Children.Add(CreateButtonBorderLine(parentPageModel), 4, 0);
                Container.Children.Add(CreateSendToVehicleButton(parentPageModel), 5, 0);
            }

            if (useBottomBorder)
            {
                var bottomBorder = new BorderLine(isHorizontal: true);
                Container.Children.Add(bottomBorder, 0, 1);
                // Computed after any ORV columns were added, so the border spans four or six
                // columns.
                Grid.SetColumnSpan(bottomBorder, Container.ColumnDefinitions.Count);
            }
            View = Container;

            // The long-press command is set on every platform; the item-selected command is set as
            // the tap command only on Android.
            if (parentPageModel != null)
            {
                var effect = new LongPressGestureEffect();

                LongPressGestureEffect.SetLongPressCommand(Container, parentPageModel.LongPressCommand);

                if(Device.RuntimePlatform == Device.Android)
                {
                    LongPressGestureEffect.SetTapCommand(Container, parentPageModel.ItemSelectedCommand);
                }

                Container.Effects.Add(effect);

                // The row root is taken out of the accessibility tree, while the checkbox was put
                // into it above.
                this.View.SetValue(AutomationProperties.IsInAccessibleTreeProperty, false);
            }
        }

        /// <summary>
        /// Acts only when the context is a SelectableListItem&lt;ModelBase&gt; wrapping a
        /// Collection; any other context goes straight to the base call.
        /// </summary>
        protected override void OnBindingContextChanged()
        {
            if (!(BindingContext is SelectableListItem<ModelBase> item)
                || !(item.TModelBase is Collection))
            {
                base.OnBindingContextChanged();
                return;
            }

            // The parameter is the whole list item wrapper, not its TModelBase. If multi-selection
            // is disabled, the parameters are left as they were.
            if (!DisableMultiSelection)
            {
                LongPressGestureEffect.SetLongPressCommandParameter(Container, BindingContext);

                if(Device.RuntimePlatform == Device.Android)
                {
                    LongPressGestureEffect.SetTapCommandParameter(Container, BindingContext);
                }
            }

            base.OnBindingContextChanged();
        }

        public bool DisableMultiSelection {
            get { return (bool)GetValue(DisableMultiSelectionProperty); }
            set {
                if (Equals(DisableMultiSelection, value))
                {
                    return;
                }

                SetValue(DisableMultiSelectionProperty, value);
                OnPropertyChanged(nameof(DisableMultiSelection));
            }
        }

        /// <summary>
        /// A vertical divider given the page model as binding context, visible only while
        /// CanSyncToVehicle is true.
        /// </summary>
        View CreateButtonBorderLine(object bindingContext)
        {
            var hasBorderLine = new BorderLine(isHorizontal: false)
            {
                AutomationId = "buttonBorderLine",
                HorizontalOptions = LayoutOptions.Start,
                BindingContext = bindingContext
            };
            hasBorderLine.SetBinding(VisualElement.IsVisibleProperty, "CanSyncToVehicle");

            return hasBorderLine;
        }

        /// <summary>
        /// The tap gesture sits on the 117-high grid, not on the 26-wide image, so the whole grid
        /// area is tappable. No CommandParameter is bound, so SyncToVehicleCommand is invoked with
        /// a null parameter.
        /// </summary>
        View CreateSendToVehicleButton(object bindingContext)
        {
            sendToVehicleImage = new Image
            {
                AutomationId = "imgSendToVehicle",
                WidthRequest = 26,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                Aspect = Aspect.AspectFit,
                Margin = new Thickness(6, 0)
            };

            var grdHitBox = new Grid
            {
                AutomationId = "grdButtonHitbox",
                HeightRequest = 117,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                BindingContext = bindingContext,
                Children = { sendToVehicleImage }
            };

            grdHitBox.SetBinding(VisualElement.IsVisibleProperty, "CanSyncToVehicle");

            sendToVehicleButtonTapGesture = new TapGestureRecognizer
            {
                BindingContext = bindingContext
            };
            sendToVehicleButtonTapGesture.SetBinding(TapGestureRecognizer.CommandProperty, "SyncToVehicleCommand");

            grdHitBox.GestureRecognizers.Add(sendToVehicleButtonTapGesture);

            return grdHitBox;
        }

    }
}
