/*
 * Holds a fixed HTML string as a leaf of the content tree.
 */
using System;

namespace DalleVik.Portable.PageModels.Cms
{
    public class StaticHtmlContentViewModel : HtmlContentViewModelBase, IStaticHtmlContentViewModel
    {
        private string value = string.Empty;

        /// <summary>
        /// Hides the base read-only Value with a settable one. A null assignment is stored as an
        /// empty string, and the setter raises Value so that parent wrappers and lists re-render.
        /// </summary>
        public new string Value
        {
            get => value;
            set
            {
                if (string.Equals(this.value, value, StringComparison.Ordinal))
                    return;

                this.value = value ?? string.Empty;
                RaisePropertyChanged();
            }
        }

        protected override string GetValue()
        {
            return value;
        }
    }
}
