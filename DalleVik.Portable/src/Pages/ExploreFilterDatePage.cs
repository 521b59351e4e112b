/*
 * Code-behind for a page whose tap handler gives visual feedback by briefly flashing the border
 * frame's background from white toward light gray, then restoring white.
 */
using System;
using FFImageLoading.Forms;
using DalleVik.Portable.Converters;
using DalleVik.Portable.I18n;
using DalleVik.Portable.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DalleVik.Portable.Pages
{
    public partial class ExploreFilterDatePage : PageBase
    {
        public ExploreFilterDatePage()
        {
            InitializeComponent();
        }

        private async void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            await Sharpnado.Presentation.Forms.Helpers.ViewExtensions.ColorTo(BorderFrame, Color.White, Color.LightGray, c => BorderFrame.BackgroundColor = c, 250);
            // The color animation ends on light gray, so the frame is reset to white after it
            // finishes.
            BorderFrame.BackgroundColor = Color.White;
        }
    }
}
