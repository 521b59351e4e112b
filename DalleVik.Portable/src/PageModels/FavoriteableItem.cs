using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using DalleVik.Portable.Extensions;
using System.Runtime.CompilerServices;
using DalleVik.Portable.Models;

namespace DalleVik.Portable.PageModels
{
    public class FavoriteableItem<T>: INotifyPropertyChanged
        where T : ModelBase
    {

        public FavoriteableItem(T model)
        {
            TModelBase = model;
        }

        private T _tModelBase;
        public T TModelBase
        {
            get => _tModelBase;
            set
            {
                if (Equals(_tModelBase, value))
                {
                    return;
                }

                _tModelBase = value;
                RaisePropertyChanged(new PropertyChangedEventArgs(nameof(TModelBase)));
            }
        }

        private bool _isFavorited;
        public bool IsFavorited
        {
            get => _isFavorited;
            set
            {
                if (_isFavorited == value)
                {
                    return;
                }

                _isFavorited = value;
                RaisePropertyChanged(new PropertyChangedEventArgs(nameof(IsFavorited)));
            }
        }

        private bool _isFavoriteable = true;
        public bool IsFavoriteable
        {
            get => _isFavoriteable;
            set
            {
                if (_isFavoriteable == value)
                {
                    return;
                }

                _isFavoriteable = value;
                RaisePropertyChanged(new PropertyChangedEventArgs(nameof(IsFavoriteable)));
            }
        }

        public Guid? ShareId
        {
            get => _shareId;
            set
            {
                if (ShareId == value)
                {
                    return;
                }

                _shareId = value;
                RaisePropertyChanged(new PropertyChangedEventArgs(nameof(ShareId)));
            }
        }

        private Guid? _shareId;

        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        [GeneratedCode("PropertyChanged.Fody", "3.4.0.0")]
        [DebuggerNonUserCode]
        protected void RaisePropertyChanged(PropertyChangedEventArgs eventArgs)
        {
           PropertyChangedEventHandler propertyChanged = PropertyChanged;

            if (propertyChanged != null)
            {
                propertyChanged(this, eventArgs);
            }
        }
    }
}
