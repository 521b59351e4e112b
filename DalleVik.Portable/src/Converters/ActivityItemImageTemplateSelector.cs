/*
 * Chooses a cell template: FlyByTemplate for an ActivityDetailImage flagged as a fly-by URL,
 * ImageTemplate for every other item, including null.
 */
using DalleVik.Portable.Services.Share;
using Xamarin.Forms;

namespace DalleVik.Portable.Converters
{
    public class ActivityItemImageTemplateSelector : DataTemplateSelector
    {
        public DataTemplate FlyByTemplate { get; set; }

        public DataTemplate ImageTemplate { get; set; }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
            => (item as ActivityDetailImage)?.IsFlyByUrl == true ? FlyByTemplate : ImageTemplate;
    }
}
