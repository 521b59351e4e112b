using System;

namespace DalleVik.Portable
{
    public enum RepositoryOperation
    {
        Create,
        Insert,
        Add,
        Update,
        Delete
    }

    /// <summary>
    /// Published by a repository after it changed the entity with the given Guid.
    /// </summary>
    public class RepositoryUpdatedMessage<T>
    {
        public RepositoryUpdatedMessage(RepositoryOperation repositoryOperation, Guid guid)
        {
            RepositoryOperation = repositoryOperation;
            Guid = guid;
        }

        public RepositoryOperation RepositoryOperation { get; }

        public Guid Guid { get; }
    }
}
