/*
 * Concatenates the Value of an ordered list of HTML view models, each followed by a line break. It
 * re-raises any child's Value change as its own, so containing wrappers see the update.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;

namespace DalleVik.Portable.PageModels.Cms
{
    public class ListHtmlContentViewModel : HtmlContentViewModelBase, IListHtmlContentViewModel
    {
        List<IHtmlContentViewModel> htmlContentList = new List<IHtmlContentViewModel>();

        /// <summary>
        /// Content must not be null. Duplicates are allowed, and each Add subscribes again, so an
        /// item added twice renders twice and forwards each change twice.
        /// </summary>
        public void Add(IHtmlContentViewModel content)
        {
            htmlContentList.Add(content);
            RaisePropertyChanged(nameof(Value));
            content.PropertyChanged += OnPropertyChangedHandler;
        }

        public void Remove(IHtmlContentViewModel content)
        {
            // Remove drops only the first occurrence and one subscription.
            if (htmlContentList.Contains(content))
            {
                htmlContentList.Remove(content);
                content.PropertyChanged -= OnPropertyChangedHandler;
                RaisePropertyChanged(nameof(Value));
            }
        }

        protected override string GetValue()
        {
            // An empty list renders as an empty string.
            if (htmlContentList?.Any() != true)
                return string.Empty;

            var stringBuilder = new StringBuilder();
            foreach (var item in htmlContentList)
            {
                stringBuilder.AppendLine(item.Value);
            }

            return stringBuilder.ToString();
        }

        private void OnPropertyChangedHandler(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(Value))
                RaisePropertyChanged(nameof(Value));
        }
    }
}
