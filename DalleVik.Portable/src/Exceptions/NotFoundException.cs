/*
 * A plain exception with no message or data; only its type carries meaning.
 */
using System;

namespace DalleVik.Portable.Exceptions
{
    public class NotFoundException : Exception
    {
        public NotFoundException() : base() { }
    }
}
