/*
 * Output channel with separate normal, error and debug streams. Each stream has plain and
 * format-string writes, line variants and a JSON write, and three enabled queries report whether
 * output in general, debug output and JSON output are switched on.
 */
namespace Jalmemex.AdvancedPackageManager.Utilities.Console
{
    public interface IConsole
    {
        bool IsEnabled();
        bool IsDebugEnabled();
        bool IsJsonEnabled();

        void Write(string msg);
        void Write(string format, params object[] arguments);

        void WriteLine(string msg = "");
        void WriteLine(string format, params object[] arguments);

        void WriteError(string msg);
        void WriteError(string format, params object[] arguments);

        void WriteErrorLine(string msg = "");
        void WriteErrorLine(string format, params object[] arguments);

        void WriteDebug(string msg);
        void WriteDebug(string format, params object[] arguments);

        void WriteDebugLine(string msg = "");
        void WriteDebugLine(string format, params object[] arguments);

        void WriteJson<T>(T json);

        void WriteErrorJson<T>(T json);

        void WriteDebugJson<T>(T json);
    }
}
