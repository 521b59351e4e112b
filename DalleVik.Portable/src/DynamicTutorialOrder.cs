/*
 * Orders dynamic tutorials by PageModelOrder first, then by Order when page values tie, for use as
 * an IComparer in sorts.
 */
using System;
using System.Collections.Generic;
using DalleVik.Portable.Common;
using DalleVik.Portable.Extensions;
using DalleVik.Portable.Models;

namespace DalleVik.Portable
{
	public class DynamicTutorialOrder: IComparer<DynamicTutorial>
	{
		public int Compare (DynamicTutorial x, DynamicTutorial y)
		{
			var pageOrder = x.PageModelOrder.CompareTo(y.PageModelOrder);
			return pageOrder != 0 ? pageOrder : x.Order.CompareTo(y.Order);
		}
	}
}
