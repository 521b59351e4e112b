using Xamarin.Forms;

namespace DalleVik.Portable.Controls
{
    /// <summary>
    /// Sku switch
    /// </summary>
    public class SkuSwitch : Switch
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SkuSwitch"/> class.
        /// </summary>
        public SkuSwitch()
        {
        }
    }
}
