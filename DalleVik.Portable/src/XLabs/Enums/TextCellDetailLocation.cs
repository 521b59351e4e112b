/*
 * Detail text placement for a text cell; Bottom and Middle implicitly equal 2 and 3.
 */
using Xamarin.Forms;

namespace XLabs.Enums
{
  public enum TextCellDetailLocation
  {
    Below=0,
    Right=1,
    Bottom,
    Middle
  }
}
