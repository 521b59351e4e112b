/*
 * Holds one map tile together with the models of type T that belong to it and the time they were
 * last queried. Each setter ignores an equal value; otherwise it stores the value, sets IsChanged
 * and calls OnPropertyChanged.
 */
using System;
using System.Collections.Generic;

namespace DalleVik.Portable.Models
{
    public class TiledModels<T> : ModelBase where T : ModelWithLocation
    {
        private Tile _tile;
        public Tile Tile
        {
            get { return _tile; }
            set
            {
                if (Equals(_tile, value)) return;
                _tile = value;
                IsChanged = true;
                OnPropertyChanged();
            }
        }

        private List<T> _models;
        public List<T> Models
        {
            get { return _models; }
            set
            {
                // object.Equals compares lists by reference, so assigning a new list with the same
                // items still counts as a change, while editing the current list in place sets
                // nothing.
                if (Equals(Models, value)) return;
                _models = value;
                IsChanged = true;
                OnPropertyChanged();
            }
        }

        private DateTime _lastQuery;
        public DateTime LastQuery
        {
            get { return _lastQuery; }
            set
            {
                if (DateTime.Equals(_lastQuery, value)) return;
                _lastQuery = value;
                IsChanged = true;
                OnPropertyChanged();
            }
        }
    }
}
