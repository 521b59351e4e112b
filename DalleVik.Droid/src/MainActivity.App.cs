/*
 * Gives LoadApp its body, which loads the shared App; OnCreate calls it after the platform
 * services are registered.
 */
using DalleVik.Portable;

namespace DalleVik.Droid
{
	public partial class MainActivity
	{
		partial void LoadApp() => LoadApplication(new App());
	}
}
