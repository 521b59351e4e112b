/*
 * Stores a model's identity (ID, year, description and product line) and its health data as
 * change-tracked properties. Each setter returns early when the new value equals the current one.
 * Otherwise it stores the value, sets IsChanged, and calls OnPropertyChanged with the property's
 * name. Strings are compared ordinally, the nullable year by value, and the two lists through
 * Equals.
 */
using System;
using System.Collections.Generic;

namespace DalleVik.Portable.Models
{
    public class ModelHealthSet : ModelBase
    {
        private string _modelId;
        public string ModelId
        {
            get
            {
                return _modelId;
            }
            set
            {
                // An ordinal comparison is case-sensitive, so "abc" and "ABC" differ and a
                // case-only edit counts as a change. Two nulls are equal, so they cause no update.
                if (String.Equals(_modelId, value, StringComparison.Ordinal))
                {
                    return;
                }

                _modelId = value;
                IsChanged = true;
                OnPropertyChanged(nameof(ModelId));
            }
        }

        private int? _modelYear;
        public int? ModelYear
        {
            get
            {
                return _modelYear;
            }
            set
            {
                // Nullable equality works even when the year is null: null against null returns
                // early, 2020 against 2020 returns early, and null against 2020 stores the new
                // value and marks the set changed.
                if (ModelYear.Equals(value))
                {
                    return;
                }

                _modelYear = value;
                IsChanged = true;
                OnPropertyChanged(nameof(ModelYear));
            }
        }

        private string _description;
        public string Description
        {
            get
            {
                return _description;
            }
            set
            {
                if (String.Equals(_description, value, StringComparison.Ordinal))
                {
                    return;
                }

                _description = value;
                IsChanged = true;
                OnPropertyChanged(nameof(Description));
            }
        }

        private string _productLine;
        public string ProductLine
        {
            get
            {
                return _productLine;
            }
            set
            {
                if (String.Equals(_productLine, value, StringComparison.Ordinal))
                {
                    return;
                }

                _productLine = value;
                IsChanged = true;
                OnPropertyChanged(nameof(ProductLine));
            }
        }

        private List<VehicleHealthValue> _equipmentHealthValues;
        public List<VehicleHealthValue> EquipmentHealthValues
        {
            get
            {
                return _equipmentHealthValues;
            }
            set
            {
                // List does not override Equals, so this compares references. Assigning a new list
                // with the same contents still marks the set changed. Adding to or removing from
                // the held list in place neither sets IsChanged nor raises a notification.
                if (Equals(EquipmentHealthValues, value))
                {
                    return;
                }
                _equipmentHealthValues = value;
                IsChanged = true;
                OnPropertyChanged(nameof(EquipmentHealthValues));
            }
        }

        private List<MaintenanceInterval> _maintenanceIntervals;
        public List<MaintenanceInterval> MaintenanceIntervals
        {
            get
            {
                return _maintenanceIntervals;
            }
            set
            {
                // The same reference rule applies here: only assigning the identical list instance
                // is skipped.
                if (Equals(MaintenanceIntervals, value))
                {
                    return;
                }
                _maintenanceIntervals = value;
                IsChanged = true;
                OnPropertyChanged(nameof(MaintenanceIntervals));
            }
        }
    }
}
