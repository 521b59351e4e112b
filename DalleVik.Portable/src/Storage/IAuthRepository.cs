/*
 * Reads, upserts and deletes a single AuthState. Updates go through an action applied to that
 * state, and writes report success as a bool.
 */
using System;
using System.Threading.Tasks;
using DalleVik.Portable.Models;

namespace DalleVik.Portable.Storage
{
    public interface IAuthRepository
    {
        Task<AuthState> TryGet();

        Task<bool> TryUpsert(Action<AuthState> upsertAction);

        Task<bool> TryDelete();
    }
}
