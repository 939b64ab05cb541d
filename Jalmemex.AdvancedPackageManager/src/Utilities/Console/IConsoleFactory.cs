/*
 * Hands out consoles and holds the switches for enabled, debug and JSON output.
 */
namespace Jalmemex.AdvancedPackageManager.Utilities.Console
{
    public interface IConsoleFactory
    {
        bool Enabled { get; set; }
        bool DebugEnabled { get; set; }
        bool JsonEnabled { get; set; }
        IConsole GetConsole();
    }
}
