/*
 * Xamarin.Forms view that exposes two bindable command properties, one for launching external URLs
 * and one for launching navigation. After the XAML content is built, it ties the items view's
 * visibility to the binding context's ItemChildren through CollectionHasObjectsConverter.
 */
using System.Windows.Input;
using FFImageLoading.Forms;
using DalleVik.Portable.Controls;
using DalleVik.Portable.Controls.Buttons;
using DalleVik.Portable.Converters;
using DalleVik.Portable.Effects;
using DalleVik.Portable.Models;
using Xamarin.Forms;

namespace DalleVik.Portable.Pages.CommunityTab
{
  public partial class EventActivityPageDetailsView : ActivityPageDetailsCollectionViewBase
  {
    /// <summary>
    /// The default is null and the mode is OneWay, so a binding set by a parent page flows into
    /// this view and is never written back.
    /// </summary>
    public static readonly BindableProperty LaunchExternalUrlCommandProperty = BindableProperty.Create(
            nameof( LaunchExternalUrlCommand ),
            typeof( ICommand ),
            typeof( EventActivityPageDetailsView ),
            null,
            BindingMode.OneWay );

    public static readonly BindableProperty LaunchNavigationCommandProperty = BindableProperty.Create(
            nameof( LaunchNavigationCommand ),
            typeof( ICommand ),
            typeof( EventActivityPageDetailsView ),
            null,
            BindingMode.OneWay );

    public EventActivityPageDetailsView()
    {
      InitializeComponent();

      // This must follow InitializeComponent, because itemsView is created there.
      itemsView.SetBinding( IsVisibleProperty, "ItemChildren", converter: new CollectionHasObjectsConverter() );
    }

    public ICommand LaunchExternalUrlCommand
    {
      get => (ICommand)GetValue( LaunchExternalUrlCommandProperty );
      set
      {
        // Assigning the same command again, including null to null, does nothing.
        if( Equals( LaunchExternalUrlCommand, value ) )
          return;
        SetValue( LaunchExternalUrlCommandProperty, value );
        OnPropertyChanged();
      }
    }

    public ICommand LaunchNavigationCommand
    {
      get => (ICommand)GetValue( LaunchNavigationCommandProperty );
      set
      {
        // Same guard as the URL command: an unchanged value skips SetValue and the notification.
        if( Equals( LaunchNavigationCommand, value ) )
          return;
        SetValue( LaunchNavigationCommandProperty, value );
        OnPropertyChanged();
      }
    }
  }
}
