namespace DalleVik.Portable.Models
{
    /// <summary>
    /// None comes first, so it is the value of an unset field.
    /// </summary>
    public enum AuthenticationState
    {
        None,
        Anonymous,
        Authenticated
    }
}
