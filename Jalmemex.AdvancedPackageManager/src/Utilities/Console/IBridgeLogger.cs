/*
 * Logging sink with debug, error and info levels.
 */
namespace Jalmemex.AdvancedPackageManager.Utilities.Console
{
    public interface IBridgeLogger
    {
        void Debug(string msg);
        void Error(string msg);
        void Info(string msg);
    }
}
