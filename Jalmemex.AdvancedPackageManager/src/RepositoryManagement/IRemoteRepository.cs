namespace Jalmemex.AdvancedPackageManager.RepositoryManagement
{
    /// <summary>
    /// Repository packages are taken from; it is only read.
    /// </summary>
    public interface IRemoteRepository : IRepository
    {
    }
}
