/*
 * Page model with no state or behaviour beyond PageModelBase.
 */
using Xamarin.Forms;


namespace DalleVik.Portable.PageModels
{
	public class ConfigMapPageModel : PageModelBase
	{
		public ConfigMapPageModel ()
		{
		}
	}
}
