/*
 * Extends a map overlay with entity handling for one model type. Entities can be set, cleared,
 * added or updated, and one can be selected by Guid or all deselected.
 */
using System;
using System.Collections.Generic;

using DalleVik.Portable.Models;

namespace DalleVik.Portable.Map
{
    public interface IMapOverlay<TEntity> : IMapOverlay
        where TEntity : ModelBase
    {

        void ClearEntities();

        void SetEntities(IEnumerable<TEntity> entities);

        void AddEntity(TEntity entity);

        void UpdateEntity(TEntity entity);

        void SelectEntity(Guid entityGuid);

        void DeselectEntities();
    }
}
