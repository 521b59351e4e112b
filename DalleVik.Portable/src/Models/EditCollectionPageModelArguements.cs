/*
 * Passes a collection, its member models and the page mode to the collection editing page; both
 * references start as null.
 */
using DalleVik.Portable.PageModels;
using System.Collections.Generic;

namespace DalleVik.Portable.Models
{
    public class EditCollectionPageModelArguements
    {
        public IEnumerable<ModelBase> CollectionModels { get; set; } = null;

        public Collection Collection { get; set; } = null;

        public EditCollectionPageModel.PageModes Mode { get; set; }
    }
}
