using System;

namespace DalleVik.Portable.Models
{
    using System;

    /// <summary>
    /// Navigation result.
    /// </summary>
    public class NavigationResult : INavigationResult
    {

        /// <summary>
        /// Gets or sets a value indicating whether the navigation operation has been successful.
        /// </summary>
        /// <value>The success.</value>
        public bool Success { get; set; } = true;

        /// <summary>
        /// Gets or sets the exception.
        /// </summary>
        /// <value>The exception.</value>
        public Exception Exception { get; set; }

        /// <summary>
        /// Stays null unless set. A new result reports success, because Success defaults to true.
        /// </summary>
        public Guid? PageInstanceId { get; set; }

    }
}
