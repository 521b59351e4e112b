/*
 * Constructs a page and loads pictures for its two marker images, declared in XAML, from embedded
 * resources.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DalleVik.Portable.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ReportIssueSetLocationPage : PageBase
    {   
        public ReportIssueSetLocationPage()
        {
            InitializeComponent();

            // InitializeComponent creates these named fields, so setting their sources any earlier
            // would dereference null.
            setWaypointMarker.Source = ImageSource.FromResource("DalleVik.Portable.Resources.SetWaypointMarker.png");
            feedbackAnnotationMarker.Source = ImageSource.FromResource("DalleVik.Portable.Resources.FeedbackAnnotationMarker.png");
        }
    }
}
