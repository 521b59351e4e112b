/*
 * Android auth repository: a MigratoryAuthRepository wrapping an AuthRepositoryV3AllSecure that
 * stores data through a SecureStorageLocker.
 */
using DalleVik.Portable;
using DalleVik.Portable.Storage;

namespace DalleVik.Droid.LocalServices
{
    public class DroidAuthRepository : MigratoryAuthRepository
    {
        public DroidAuthRepository() : base(new AuthRepositoryV3AllSecure(new SecureStorageLocker()))
        {
            
        }
    }
}
