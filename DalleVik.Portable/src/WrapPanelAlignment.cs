/*
 * Bit flags, each a distinct power of two, so values can be combined.
 */
using System;

namespace DalleVik.Portable
{
    [Flags]
    public enum WrapPanelAlignment
    {
        LeftElipses = 1,
        LeftMultiRow = 2,
        RightElipses = 4,
        RightMultiRow = 8
    }
}
