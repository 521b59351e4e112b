namespace DalleVik.Portable.Models
{
    /// <summary>
    /// Values are numbered by position, with Login as 0.
    /// </summary>
    public enum AuthenticationStateTransitionName
    {
        Login,
        Signup,
        ContinueAsGuest,
        Logout,
        RefreshIdToken,
        RevokeRefreshToken,
        ResetPassword
    }
}
