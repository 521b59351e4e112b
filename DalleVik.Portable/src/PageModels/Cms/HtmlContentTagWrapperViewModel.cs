/*
 * Renders an optional tag with attributes around a single inner HTML view model and keeps its
 * Value notification in step with the inner one. Setting Tag or InnerHtml, or changing the
 * attributes, raises a Value change. A subscription to the inner model's PropertyChanged forwards
 * that model's Value changes, so nested wrappers notify up the whole tree. Without a tag, the
 * inner markup passes through unchanged.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;

namespace DalleVik.Portable.PageModels.Cms
{
    public class HtmlContentTagWrapperViewModel : HtmlContentViewModelBase, IHtmlContentTagWrapperViewModel
    {
        private IHtmlContentViewModel innerHtml;
        private string tag;

        public string Tag
        {
            get => tag;
            set
            {
                // The ordinal comparison skips redundant notifications; a real change raises Value
                // before Tag.
                if (string.Equals(tag, value, StringComparison.Ordinal))
                    return;

                tag = value;
                RaisePropertyChanged(nameof(Value));
                RaisePropertyChanged();
            }
        }

        public IHtmlContentViewModel InnerHtml
        {
            get => innerHtml;
            set
            {
                // This is object.Equals, so assigning the same instance, or one that reports
                // itself equal, is a no-op and keeps the existing subscription.
                if (Equals(innerHtml, value))
                    return;

                // Unsubscribing the old inner model stops its later changes from still raising
                // Value here.
                if (innerHtml != null)
                    innerHtml.PropertyChanged -= InnerHtml_PropertyChanged;

                innerHtml = value;
                RaisePropertyChanged(nameof(Value));
                RaisePropertyChanged();

                if (innerHtml != null)
                    innerHtml.PropertyChanged += InnerHtml_PropertyChanged;
            }
        }

        public void AddOrUpdateAttribute(string attrName, string attrVal)
        {
            // The indexer adds a new key or replaces an existing value, so each attribute name
            // appears at most once.
            attributes[attrName] = attrVal;
            RaisePropertyChanged(nameof(Value));
        }

        public bool ContainsAttribute(string attrName)
        {
            return attributes.ContainsKey(attrName);
        }

        public void RemoveAttribute(string attrName)
        {
            // A name that is not present is ignored and raises no notification.
            if (attributes.ContainsKey(attrName))
            {
                attributes.Remove(attrName);
                RaisePropertyChanged(nameof(Value));
            }
        }

        protected override string GetValue()
        {
            // Example: Tag "body", inner Value "x" and attribute class=a render as <body
            // class="a">, a newline, x, a newline, then </body>. With a tag but no inner model,
            // the result is an empty string, not an empty element.
            if (!string.IsNullOrEmpty(Tag) && InnerHtml != null)
            {
                var stringBuilder = new StringBuilder();
                stringBuilder.Append("<").Append(Tag);

                if (attributes?.Any() == true)
                {
                    foreach (var attribute in attributes)
                    {
                        stringBuilder.Append(" ");
                        stringBuilder.Append(attribute.Key);
                        stringBuilder.Append("=\"");
                        stringBuilder.Append(attribute.Value);
                        stringBuilder.Append("\"");
                    }
                }

                stringBuilder.AppendLine(">");
                stringBuilder.AppendLine(InnerHtml.Value);
                stringBuilder.Append("</").Append(Tag).Append(">");
                return stringBuilder.ToString();
            }
            else if (InnerHtml != null)
                return InnerHtml.Value;
            else
                return string.Empty;
        }

        private void InnerHtml_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only Value changes are forwarded; other inner property changes are dropped.
            if (e.PropertyName == nameof(Value))
                RaisePropertyChanged(nameof(Value));
        }

        /// <summary>
        /// Keys are attribute names. Values are written as given between double quotes.
        /// </summary>
        private Dictionary<string, string> attributes = new Dictionary<string, string>();
    }
}
