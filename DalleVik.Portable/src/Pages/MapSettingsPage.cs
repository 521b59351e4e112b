/*
 * Shows map settings as a form table with one disclosure cell whose text is the current base
 * layer's name and whose tap runs the ChooseBaseLayer command, both bound against the page's
 * binding context. The stored page model is told to refresh each time the page appears.
 */
using Xamarin.Forms;
using DalleVik.Portable.PageModels;
using DalleVik.Portable.Models;

namespace DalleVik.Portable.Pages
{
    public class MapSettingsPage : ContentPage
    {
        MapSettingsPageModel pageModel;
        public MapSettingsPage(MapSettingsPageModel pageModel)
        {
            this.pageModel = pageModel;
            var baseLayerCell = new XLabs.Forms.Controls.ExtendedTextCell()
            {
                ShowDisclosure=true,
            };
            baseLayerCell.SetBinding<MapSettingsPageModel>(TextCell.CommandProperty, vm => vm.ChooseBaseLayer);
            baseLayerCell.SetBinding<MapSettingsPageModel>(TextCell.TextProperty, vm => vm.BaseLayer.Name);
            Content = new StackLayout
            {
                Orientation=StackOrientation.Vertical,
                Children = {
                    new Label { Text = "Layers" },
                    new TableView()
                    {
                        Intent=TableIntent.Form,
                        Root=new TableRoot{
                            new TableSection{
                                baseLayerCell
                            }
                        }
                    }

                }
            };
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Runs on every appearance rather than once in the constructor, so returning to the
            // page refreshes the model again.
            pageModel.Refresh();
        }
    }
}
