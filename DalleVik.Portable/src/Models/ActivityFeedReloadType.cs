/*
 * Selects how an activity feed load proceeds: by default, by reloading, or by going to a post.
 */
namespace DalleVik.Portable.Models
{
	public enum ActivityFeedReloadType
	{
		Default,
		Reload,
		GoToPost
	}
}
