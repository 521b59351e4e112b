using DalleVik.Portable.PageModels;

namespace DalleVik.Portable
{
	/// <summary>
	/// Archived trouble codes list page model.
	/// </summary>
	public class ArchivedTroubleCodesListPageModel : PageModelBase
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="DalleVik.Portable.ArchivedTroubleCodesListPageModel"/> class.
		/// </summary>
		public ArchivedTroubleCodesListPageModel ()
		{

		}
	}
}
