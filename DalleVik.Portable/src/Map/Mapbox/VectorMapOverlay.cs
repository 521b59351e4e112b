using System.Collections.ObjectModel;

namespace DalleVik.Portable.Map.Mapbox
{
    /// <summary>
    /// An overlay of map layers; a baked one draws data of the map's style, otherwise its Features are drawn from a source of its own.
    /// </summary>
    public class VectorMapOverlay : MapOverlay
    {
        private ObservableCollection<MapFeature> features;

        public bool IsBaked { get; set; }

        public ObservableCollection<LayerSelector> Layers { get; set; }

        public ObservableCollection<MapFeature> Features
        {
            get => features;
            set
            {
                if (ReferenceEquals(features, value))
                    return;
                features = value;
                OnPropertyChanged(nameof(Features));
            }
        }
    }
}
