/*
 * An exception with no message or data, signalled only by its type.
 */
using System;

namespace DalleVik.Portable
{
    public class ItemGoneException : Exception
    {
        public ItemGoneException()
        {
        }
    }
}
