/*
 * NOPConsole discards all output and reports every flag as false. StaticConsoleBinder is a
 * process-wide singleton IConsoleFactory. It returns a NOPConsole until a factory is bound with
 * SetConsoleFactory. It then returns the console that factory gave at bind time. The console is
 * taken once at binding, so GetConsole returns the same object on every call. Changes to the bound
 * factory's settings are seen only after binding again.
 */
namespace Jalmemex.AdvancedPackageManager.Utilities.Console
{
    internal class NOPConsole : IConsole
    {
        internal NOPConsole()
        {
        }

        public bool IsDebugEnabled()
        {
            return false;
        }

        public bool IsEnabled()
        {
            return false;
        }

        public bool IsJsonEnabled()
        {
            return false;
        }

        public void Write(string msg)
        {
        }

        public void Write(string format, params object[] arguments)
        {
        }

        public void WriteDebug(string msg)
        {
        }

        public void WriteDebug(string format, params object[] arguments)
        {
        }

        public void WriteDebugJson<T>(T json)
        {
        }

        public void WriteDebugLine(string msg)
        {
        }

        public void WriteDebugLine(string format, params object[] arguments)
        {
        }

        public void WriteError(string msg)
        {
        }

        public void WriteError(string format, params object[] arguments)
        {
        }

        public void WriteErrorJson<T>(T json)
        {
        }

        public void WriteErrorLine(string msg)
        {
        }

        public void WriteErrorLine(string format, params object[] arguments)
        {
        }

        public void WriteJson<T>(T json)
        {
        }

        public void WriteLine(string msg)
        {
        }

        public void WriteLine(string format, params object[] arguments)
        {
        }
    }

    public class StaticConsoleBinder : IConsoleFactory
    {
        private static readonly StaticConsoleBinder instance = new StaticConsoleBinder();

        private IConsoleFactory consoleFactory = null;
        /// <summary>
        /// Starts silent so GetConsole never returns null, even before any binding.
        /// </summary>
        private IConsole console = new NOPConsole();

        private StaticConsoleBinder()
        {
        }

        /// <summary>
        /// The flag properties throw on both get and set; flags must be set on the factory that is
        /// bound.
        /// </summary>
        public bool Enabled { get => throw new System.ArgumentException("Enabled cannot be set on static console binder"); 
            set => throw new System.ArgumentException("Enabled cannot be set on static console binder"); }
        public bool DebugEnabled { get => throw new System.ArgumentException("DebugEnabled cannot be set on static console binder"); 
            set => throw new System.ArgumentException("DebugEnabled cannot be set on static console binder"); }
        public bool JsonEnabled { get => throw new System.ArgumentException("JsonEnabled cannot be set on static console binder"); 
            set => throw new System.ArgumentException("JsonEnabled cannot be set on static console binder"); }

        public IConsoleFactory GetConsoleFactory()
        {
            return consoleFactory;
        }

        public void SetConsoleFactory(IConsoleFactory consoleFactory)
        {
            this.consoleFactory = consoleFactory;
            if (consoleFactory == null)
            {
                // Binding null goes back to silent output.
                console = new NOPConsole();
            } else
            {
                // The console is taken once here and cached, not created on each GetConsole call.
                console = consoleFactory.GetConsole();
            }
        }

        public IConsole GetConsole()
        {
            return console;
        }

        public static StaticConsoleBinder GetInstance()
        {
            return instance;
        }
    }
}
