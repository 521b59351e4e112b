/*
 * Grid subclass whose entire layout comes from its paired XAML markup, loaded at construction.
 */
using DalleVik.Portable.Extensions;
using DalleVik.Portable.Models;
using DalleVik.Portable.PageModels;
using Xamarin.Forms;

namespace DalleVik.Portable.Controls
{
    public partial class MaintenanceReminderView : Grid
    {
        public MaintenanceReminderView()
        {
            // Builds the XAML-declared children; without this call the grid stays empty.
            InitializeComponent();
        }
    }
}
