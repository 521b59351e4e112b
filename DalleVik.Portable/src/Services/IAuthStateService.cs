/*
 * Holds the stored authentication state and the current user. It offers asynchronous reading and
 * deletion, and an upsert that applies a caller-supplied action to the AuthState.
 */
using System;
using DalleVik.Portable.Models;
using System.Threading.Tasks;

namespace DalleVik.Portable.Services
{
    public interface IAuthStateService
    {
        AuthState CurrentAuthenticatedUser { get; }
        AuthenticationState CurrentState { get; }
        User CurrentUser { get; set; }
        Task<AuthState> Get();
        Task Upsert(Action<AuthState> upsertAction);
        Task<bool> Delete();
    }
}
