/*
 * Shows a Bluetooth link page with connect and disconnect buttons, device and connection status, a
 * running byte count and a scrolling column of packet panels. The whole layout is built in
 * OnAppearing, so it and the set of packet panels are rebuilt each time the page appears. Labels
 * in the main layout bind against the page's binding context, while each LinkPacketView binds its
 * labels directly to one packet view model and its measures.
 */
using DalleVik.Portable.Models;
using DalleVik.Portable.PageModels;
using Xamarin.Forms;

namespace DalleVik.Portable.Pages
{
  public class LinkStatusPage : ContentPage
  {
    /// <summary>
    /// One packet panel: its hex string on top and, below, a one-row grid with one equal-width
    /// column per measure showing the measure's title and bound value. Columns come from
    /// Measures.Count at construction, so measures added later get no column; with three measures
    /// each column takes a third of the width.
    /// </summary>
    public class LinkPacketView : StackLayout
    {
      public LinkPacketView(LinkPacketViewModel model)
      {
        this.BackgroundColor = Color.Navy;
        this.Orientation = StackOrientation.Vertical;
        this.Spacing = 0;
        Label deviceLabel = new Label() { TextColor = Color.White };
        deviceLabel.BindingContext = model;
        deviceLabel.SetBinding(Label.TextProperty, "MessageHexString");
        Grid grid = new Grid();
        grid.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
        for (var i = 0; i < model.Measures.Count; ++i)
        {
          var measure = model.Measures[i];
          grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
          Label valueLabel;
          var stack = new StackLayout()
          {
            BackgroundColor = Color.Blue,
            Spacing = 0,
            Children = {
              new Label { Text = measure.Title, TextColor=Color.White, XAlign=TextAlignment.Center },
              (valueLabel = new Label { TextColor = Color.Lime, XAlign = TextAlignment.Center, FontAttributes=FontAttributes.Bold })
            }
          };
          grid.Children.Add(stack, i, 0);
          // Only the value is bound; the title was copied once above, so later title changes are
          // not shown.
          valueLabel.BindingContext = measure;
          valueLabel.SetBinding(Label.TextProperty, "Value");
        }
        this.Children.Add(deviceLabel);
        this.Children.Add(grid);
      }
    }
    LinkStatusPageModel pageModel;
    public LinkStatusPage(LinkStatusPageModel pageModel)
    {
      this.pageModel = pageModel;

    }

    protected override void OnAppearing()
    {
      base.OnAppearing();

      Title = "AlbeTia Bluetooth Link Status";

      var lblStatus = new Label() { Text = "Disconnected" };
      lblStatus.SetBinding<LinkStatusPageModel>(Label.TextProperty, vm => vm.ConnectStatus);
      var lblTotalBytes = new Label();
      // N0 adds group separators and no decimals, so 12345 reads as 12,345 under an English
      // culture.
      lblTotalBytes.SetBinding<LinkStatusPageModel>(Label.TextProperty, vm => vm.TotalBytes, BindingMode.OneWay, stringFormat: "{0:N0}");
      var lblDevice = new Label();
      lblDevice.SetBinding<LinkStatusPageModel>(Label.TextProperty, vm => vm.Device);

      var btnConnect = new Button { Text = "Connect" };
      btnConnect.SetBinding<LinkStatusPageModel>(Button.CommandProperty, vm => vm.ConnectCommand);

      var btnDisconnect = new Button { Text = "Disconnect" };
      btnDisconnect.SetBinding<LinkStatusPageModel>(Button.CommandProperty, vm => vm.DisconnectCommand);
      var packets = new StackLayout()
      {
        BackgroundColor = ColorPalette.Black
      };
      // Panels come from the stored page model rather than the binding context, as a snapshot of
      // the list at this appearance.
      foreach (var packet in pageModel.LinkPacketViewModels)
        packets.Children.Add(new LinkPacketView(packet));

      Content = new StackLayout
      {
        Spacing = 0,
        VerticalOptions = LayoutOptions.FillAndExpand,
        Children = {
                  btnConnect,
                  btnDisconnect,
                  new StackLayout{ Spacing = 0, Orientation = StackOrientation.Horizontal,
                      Children = { new Label() { Text = "Device: "},
                                   lblDevice} }, 
                  new StackLayout{ Spacing = 0, Orientation = StackOrientation.Horizontal,
                      Children = { new Label() { Text = "Connection: "},
                                   lblStatus} },
                  new StackLayout{ Spacing = 0, Orientation = StackOrientation.Horizontal,
                      Children = { lblTotalBytes, new Label() { Text = " bytes read" } } },
                  new ScrollView
                  {
                      Orientation=ScrollOrientation.Vertical,
                      Content=packets
                  }
              }
      };
    }
  }
}
