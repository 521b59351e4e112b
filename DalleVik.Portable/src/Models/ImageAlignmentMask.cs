/*
 * Flag bits for aligning an image. Center means no bits are set, and corners combine bits, for
 * example TopLeft = 0x04 | 0x01 = 0x05.
 */
using System;

namespace DalleVik.Portable.Models
{
    [Flags]
    public enum ImageAlignmentMask
    {
        Center      = 0x00,
        Left        = 0x01,
        Right       = 0x02,
        Top         = 0x04,
        Bottom      = 0x08,
        TopLeft     = Top | Left,
        TopRight    = Top | Right,
        BottomLeft  = Bottom | Left,
        BottomRight = Bottom | Right
    }
}
