using System;
using System.Collections.ObjectModel;
using DalleVik.Portable.Models;

namespace DalleVik.Portable.PageModels
{
    /// <summary>A row of the link status page: one packet (by data id, and source address unless -1) and its measures.</summary>
    public class LinkPacketViewModel : BindableBase
    {
        string messageHexString;

        public int Id { get; set; }

        public int Address { get; set; } = -1;

        public ObservableCollection<LinkMeasureViewModel> Measures { get; set; }

        public string MessageHexString { get => messageHexString; set => SetProperty(ref messageHexString, value); }
    }

    /// <summary>One measure of a packet, shown as FormatValue gives it for the latest link data; "-" while unknown.</summary>
    public class LinkMeasureViewModel : BindableBase
    {
        string value;

        public string Title { get; set; }

        public Func<LinkData, string> FormatValue { get; set; }

        public string Value { get => value; set => SetProperty(ref this.value, value); }

        public void ApplyLinkData(LinkData data) => Value = FormatValue(data);

        public static string Format<T>(T? value, string units = "") where T : struct => value.HasValue ? value.Value + units : "-";

        public static string Format(double? value, int decimals, string units) => value.HasValue ? value.Value.ToString("F" + decimals) + units : "-";
    }
}
