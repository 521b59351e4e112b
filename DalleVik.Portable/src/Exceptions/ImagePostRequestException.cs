/*
 * Bundles a list of exceptions into one AggregateException, whose InnerExceptions hold each of
 * them.
 */
using System;
using System.Collections.Generic;

namespace DalleVik.Portable.Exceptions
{
    public class ImagePostRequestException : AggregateException
    {
        public ImagePostRequestException(List<Exception> exceptions)
            : base(exceptions)
        { }
    }
}
