using System;
using DalleVik.Portable.Models;
using DalleVik.Portable.PageModels.Base;

namespace DalleVik.Portable.PageModels
{
    /// <summary>
    /// One measure of a link packet: its title and the value FormatValue reads off the latest link data.
    /// </summary>
    public class LinkMeasureViewModel : BindableViewModelBase
    {
        private string value = Format(null);

        public string Title { get; set; }

        public Func<LinkData, string> FormatValue { get; set; }

        public string Value
        {
            get => value;
            private set { this.value = value; RaisePropertyChanged(); }
        }

        public void ApplyLinkData(LinkData data) => Value = FormatValue?.Invoke(data) ?? Format(null);

        public static string Format(object value, string units = null) => value == null ? "--" : value + units;

        public static string Format(float? value, int decimals, string units) => value == null ? "--" : value.Value.ToString("F" + decimals) + units;
    }
}
