/*
 * Reports rejected content as an HttpRequestException, so HTTP error handlers also catch it, and
 * carries a reason and a content filter type. Constructors that take no reason set Reason to
 * Unknown.
 */
using System.Net.Http;

using DalleVik.Portable.Models;

namespace DalleVik.Portable.Exceptions
{
    public class ContentRejectedException : HttpRequestException
    {
        public ContentRejectedException()
        : base()
        {
            Reason = ContentRejectedReasonType.Unknown;
        }

        /// <summary>
        /// Only this constructor sets ContentFilterType. Every other constructor leaves it at the
        /// enum's default value.
        /// </summary>
        public ContentRejectedException(ContentRejectedReasonType reason, ContentFilterType contentFilterType)
        : base()
        {
            Reason = reason;
            ContentFilterType = contentFilterType;
        }

        public ContentRejectedException(ContentRejectedReasonType reason, string message) : base(message)
        {
            Reason = reason;
        }

        public ContentRejectedException(string message) : base(message)
        {
            Reason = ContentRejectedReasonType.Unknown;
        }

        /// <summary>
        /// Both properties have public setters, so a handler can change them after construction.
        /// </summary>
        public ContentRejectedReasonType Reason { get; set; }

        public ContentFilterType ContentFilterType { get; set; }
    }
}
