/*
 * View model for one stock image with title, description, style, URL and scenery text. It can be
 * compared with raw StockImage items and with other image view models.
 */
using System;
using DalleVik.Portable.PageModels.Base;
using DalleVik.Portable.Models;

namespace DalleVik.Portable.PageModels.Images
{
    public interface IStockImageItemViewModel
        : IItemViewModel<StockImage>,
            IEquatable<IStockImageItemViewModel>
    {
        string Title { get; set; }

        string Description { get; set; }

        string ImageStyle { get; set; }

        string Url { get; set; }

        string Scenery { get; set; }
    }
}
