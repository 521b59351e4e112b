/*
 * Loading state of a group section: in progress or completed.
 */
namespace DalleVik.Portable.PageModels
{
    public enum GroupSectionStatus
    {
        LoadingInProgress,

        LoadingCompleted
    }
}
