/*
 * Declares a single asynchronous call that removes user generated content.
 */
using System.Threading.Tasks;

namespace DalleVik.Portable.Services
{
	public interface IWipeoutService
	{
		Task RemoveUserGeneratedContent();
	}
}
