/*
 * Names one TabType, fixed at construction through a private setter.
 */
using DalleVik.Portable.PageModels;

namespace DalleVik.Portable
{
	public class NavigateToTabMessage
	{
		public NavigateToTabMessage(TabType tabType)
		{
			TabType = tabType;
		}

		public TabType TabType { get; private set; }
	}
}
