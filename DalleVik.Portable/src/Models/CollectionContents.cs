/*
 * A plain list of ModelBase instances that adds no members of its own.
 */
using System.Collections.Generic;

namespace DalleVik.Portable.Models
{
    public class CollectionContents:List<ModelBase>
    {

    }
}
