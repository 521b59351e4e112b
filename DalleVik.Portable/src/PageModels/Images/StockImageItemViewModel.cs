/*
 * Holds the five display strings of one stock image for binding. Each setter raises a property
 * change only when its value actually differs. SetItem copies a model's fields in through those
 * setters. The two Equals overloads compare the same five fields, one against a StockImage model
 * and one against another item view model.
 */
using System;
using DalleVik.Portable.Models;
using DalleVik.Portable.PageModels.Base;

namespace DalleVik.Portable.PageModels.Images
{
    /// <summary>
    /// One stock background image. All string fields use ordinal comparison, so a change in case
    /// alone still counts as a change.
    /// </summary>
    public class StockImageItemViewModel : ItemViewModelBase<StockImage>, IStockImageItemViewModel
    {
        /// <summary>
        /// Starts null, so applying an image whose Title is also null raises nothing for this
        /// field.
        /// </summary>
        private string title = null;
        public string Title
        {
            get => title;
            set
            {
                // String.Equals treats two nulls as equal, so a null-to-null assignment returns
                // here without notifying.
                if (String.Equals(title, value, StringComparison.Ordinal))
                    return;
                title = value;
                RaisePropertyChanged();
            }
        }

        private string description = null;
        public string Description
        {
            get => description;
            set
            {
                if (String.Equals(description, value, StringComparison.Ordinal))
                    return;
                description = value;
                RaisePropertyChanged();
            }
        }

        private string imageStyle = null;
        public string ImageStyle
        {
            get => imageStyle;
            set
            {
                if (String.Equals(imageStyle, value, StringComparison.Ordinal))
                    return;
                imageStyle = value;
                RaisePropertyChanged();
            }
        }

        private string url = null;
        public string Url
        {
            get => url;
            set
            {
                if (String.Equals(url, value, StringComparison.Ordinal))
                    return;
                url = value;
                RaisePropertyChanged();
            }
        }

        private string scenery = null;
        public string Scenery
        {
            get => scenery;
            set
            {
                if (String.Equals(scenery, value, StringComparison.Ordinal))
                    return;
                scenery = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Fields are compared with string ==, which is ordinal and treats two nulls as equal.
        /// </summary>
        public override bool Equals(StockImage item)
            => Title == item.Title &&
               Description == item.Description &&
               ImageStyle == item.ImageStyle &&
               Url == item.Url &&
               Scenery == item.Scenery;

        /// <summary>
        /// Uses the same five-field comparison as the StockImage overload. Another item with equal
        /// strings counts as equal even when it is a different object.
        /// </summary>
        public bool Equals(IStockImageItemViewModel other)
            => Title == other.Title &&
               Description == other.Description &&
               ImageStyle == other.ImageStyle &&
               Url == other.Url &&
               Scenery == other.Scenery;

        /// <summary>
        /// Each setter raises only when its value changed. Applying the same image again therefore
        /// raises no notifications.
        /// </summary>
        public override void SetItem(StockImage item)
        {
            // The fields are assigned, and any notifications raised, in this order, from Title to
            // Scenery. For example, reapplying an image that differs only in Url raises a single
            // notification, for Url.
            Title = item.Title;
            Description = item.Description;
            ImageStyle = item.ImageStyle;
            Url = item.Url;
            Scenery = item.Scenery;
        }
    }
}
