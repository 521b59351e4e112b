using System.Collections.ObjectModel;
using DalleVik.Portable.PageModels.Base;

namespace DalleVik.Portable.PageModels
{
    /// <summary>
    /// One link packet row: its data id, the address (-1 when the id alone names it), its measures and the last raw message.
    /// </summary>
    public class LinkPacketViewModel : BindableViewModelBase
    {
        private string messageHexString;

        public int Id { get; set; }

        public int Address { get; set; } = -1;

        public ObservableCollection<LinkMeasureViewModel> Measures { get; set; } = new ObservableCollection<LinkMeasureViewModel>();

        public string MessageHexString
        {
            get => messageHexString;
            set { messageHexString = value; RaisePropertyChanged(); }
        }
    }
}
