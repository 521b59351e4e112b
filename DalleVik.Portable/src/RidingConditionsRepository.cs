/*
 * Stores riding-condition tiles through the tiled repository base and supplies only the rule that
 * turns a tile into its Guid key.
 */
using System;
using System.Reactive.Subjects;

using Akavache;

using DalleVik.Portable.Common.Events;
using DalleVik.Portable.Models;
using DalleVik.Portable.Services.Conditions;
using DalleVik.Portable.Storage;

namespace DalleVik.Portable
{
    public class RidingConditionsRepository : TiledModelRepository<TiledRidingConditions>, IRidingConditionsRepository
    {

        public RidingConditionsRepository(IBlobCache blobCache, IEventHub eventHub, IInMemoryDataCache<TiledRidingConditions> inMemoryDataCache) : base(blobCache, eventHub, inMemoryDataCache)
        {
        }

        protected override Guid ToGuid(Tile tile)
        {
            // X fills the first Guid field, and Y, Zoom and Slice are narrowed to fit the fields
            // that follow. The byte 1 << 0, equal to 1, marks the model type.
            var modelType = (byte)(1 << 0);
            return new Guid(tile.X, (short)tile.Y, (short)tile.Zoom, (byte)tile.Slice, modelType, 0, 0, 0, 0, 0, 1);
        }

    }

}
