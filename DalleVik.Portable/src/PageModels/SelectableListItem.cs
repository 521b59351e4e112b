/*
 * Wraps a model item with the state that a selectable list row binds to. IsSelected holds the
 * row's check state and ShowCheckboxColumn says whether the checkbox column shows. Each property
 * raises PropertyChanged only when its value changes.
 */
using DalleVik.Portable.Models;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace DalleVik.Portable.PageModels
{
    public class SelectableListItem<T> : INotifyPropertyChanged where T : ModelBase
    {
        private bool showCheckboxColumn;
        private bool isSelected;
        private ModelBase tModelBase;

        public SelectableListItem() { }
        /// <summary>
        /// The parameterless constructor leaves TModelBase null, while this one stores the given
        /// model.
        /// </summary>
        public SelectableListItem(ModelBase modelBase) => TModelBase = modelBase;

        public bool IsSelected
        {
            get => isSelected;
            set
            {
                if (isSelected == value) return;

                isSelected = value;
                OnPropertyChanged();
            }
        }

        public bool ShowCheckboxColumn
        {
            get => showCheckboxColumn;
            set
            {
                if (showCheckboxColumn == value)
                    return;

                showCheckboxColumn = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Typed as ModelBase, so it accepts any model, whatever T is.
        /// </summary>
        public ModelBase TModelBase
        {
            get => tModelBase;
            set
            {
                if (Equals(tModelBase, value)) return;

                tModelBase = value;
                OnPropertyChanged();
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName fills in the calling property's name, so setters call this without
        /// arguments.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
