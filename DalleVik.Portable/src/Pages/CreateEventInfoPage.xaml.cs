/*
 * Page code-behind that loads its XAML layout and sets up the image scroll view to show each item
 * in an EventImageCell.
 */
using System;
using DalleVik.Portable.Controls;
using DalleVik.Portable.PageModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DalleVik.Portable.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CreateEventInfoPage : ContentPage, INavigablePage
    {
        public event EventHandler PageAppearing;

        public CreateEventInfoPage()
        {
            InitializeComponent();

            // Must follow InitializeComponent, which creates imageScrollView; each generated cell
            // is handed the scroll view itself.
            imageScrollView.ItemTemplate = new DataTemplate(() => new EventImageCell(imageScrollView));
        }
    }
}
