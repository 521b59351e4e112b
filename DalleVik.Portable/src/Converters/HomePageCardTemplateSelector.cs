/*
 * Chooses the view for each home page card model by the model's exact runtime type. It looks the
 * type up in one static table, so every selector instance, and every item of a given type, shares
 * the same template object. A model type missing from the table, or a null item, gets an empty
 * ContentView rather than an error.
 */
using System;
using System.Collections.Generic;
using DalleVik.Portable.Controls;
using DalleVik.Portable.Controls.HomePageCards;
using DalleVik.Portable.Models;
using DalleVik.Portable.Models.HomePageCards;
using Xamarin.Forms;

namespace DalleVik.Portable.Converters
{
    public class HomePageCardTemplateSelector : DataTemplateSelector
    {
        /// <summary>
        /// Keyed by exact type, so a subclass of a listed model is not matched and falls through to
        /// the empty template. A new card needs both its model and its view added here.
        /// </summary>
        private static readonly Dictionary<Type, DataTemplate> Templates = new Dictionary<Type, DataTemplate>
        {
            { typeof(RidesCardModel), new DataTemplate(typeof(RidesCard)) },
            { typeof(RecentRideCardModel), new DataTemplate(typeof(RecentRideCard)) },
            { typeof(VehicleLocationCardModel), new DataTemplate(typeof(VehicleLocationCard)) },
            { typeof(NextServiceCardModel), new DataTemplate(typeof(NextServiceCard)) },
            { typeof(CheckInContactsCardModel), new DataTemplate(typeof(CheckInContactsCard)) },
            { typeof(OwnersManualsCardModel), new DataTemplate(typeof(OwnersManualsCard)) },
            { typeof(RideCommandPlusCardModel), new DataTemplate(typeof(RideCommandPlusCard)) },
            { typeof(AccessoriesServiceCardModel), new DataTemplate(typeof(AccessoriesServiceCard)) }
        };

        /// <summary>
        /// Used for null and unknown items, so the list still has a template and nothing is
        /// visible.
        /// </summary>
        private static readonly DataTemplate EmptyTemplate = new DataTemplate(typeof(ContentView));

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
            => item != null && Templates.TryGetValue(item.GetType(), out var template) ? template : EmptyTemplate;
    }
}
