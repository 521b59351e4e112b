/*
 * Lets a synchronizable model expose its child synchronizables and reset them asynchronously.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace DalleVik.Portable.Synchronizer2
{
  public interface ISynchronizableWithChildren : ISynchronizable
	{
    IEnumerable<ISynchronizable> GetChildSynchronizables();
    Task ResetChildSynchronizeables();
	}
}
