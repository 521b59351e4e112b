using System;

namespace DalleVik.Portable
{
    /// <summary>
    /// Used when the user has denied access to an operating system feature such as location.
    /// Use the permission field to distinguish between permissions.
    /// </summary>
    public class PermissionDeniedException : Exception
    {
        /// <summary>
        /// Leaves Permission null, so handlers cannot tell which permission was denied.
        /// </summary>
        public PermissionDeniedException()
        {
        }

        /// <summary>
        /// Constructs a PermissionDeniedException with an associated permission.
        /// </summary>
        /// <param name="permission">Permission.</param>
        public PermissionDeniedException(string permission)
        {
            Permission = permission;
        }

        /// <summary>
        /// The setter is private, so the value can be set only through the constructor.
        /// </summary>
        public string Permission { get; private set; }
    }
}
