/*
 * Pairs an ImageModel with its position and a last-item flag. IsSelected can be set only inside
 * this class.
 */
using System;
using Xamarin.Forms;

namespace DalleVik.Portable.Models
{
    public class IndexImageSource
    {
        public ImageModel ImageModel { get; set; }
        public bool IsSelected { get; private set; }
        public int Index { get; set; }
        public bool IsLast { get; set; }
    }
}
