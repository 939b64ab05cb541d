/*
 * An IConsole that writes to the process's standard output and standard error. Each kind of output
 * is gated by one of three flags fixed at construction. DefaultConsoleFactory holds mutable copies
 * of these flags. Each GetConsole call snapshots the factory's current flags, so consoles already
 * handed out ignore later changes. The debug methods add a "[DEBUG] " prefix and then call Write
 * or WriteLine, so they print only when both debugEnabled and enabled are true. The JSON methods
 * are gated by jsonEnabled and not by enabled.
 */
using System;

using Newtonsoft.Json;

namespace Jalmemex.AdvancedPackageManager.Utilities.Console
{
    internal class DefaultConsole : IConsole
    {
        private readonly bool enabled;
        private readonly bool debugEnabled;
        private readonly bool jsonEnabled;

        internal DefaultConsole(bool enabled, bool debugEnabled, bool jsonEnabled)
        {
            this.enabled = enabled;
            this.debugEnabled = debugEnabled;
            this.jsonEnabled = jsonEnabled;
        }

        public bool IsDebugEnabled()
        {
            return debugEnabled;
        }

        public bool IsEnabled()
        {
            return enabled;
        }

        public bool IsJsonEnabled()
        {
            return jsonEnabled;
        }

        public void Write(string msg)
        {
            if (enabled)
            {
                System.Console.Write(msg);
            }
        }

        public void Write(string format, params object[] arguments)
        {
            if (enabled)
            {
                System.Console.Write(format, arguments);
            }
        }

        public void WriteDebug(string msg)
        {
            if (debugEnabled)
            {
                // msg is inserted as an argument, so braces in it are printed literally.
                Write(string.Format("[DEBUG] {0}", msg));
            }
        }

        public void WriteDebug(string format, params object[] arguments)
        {
            if (debugEnabled)
            {
                // The prefix is joined to the format before formatting, so WriteDebug("n={0}", 3)
                // writes "[DEBUG] n=3", while braces in format are treated as placeholders.
                Write(string.Format("[DEBUG] {0}", format), arguments);
            }
        }

        public void WriteDebugJson<T>(T json)
        {
            if (debugEnabled && jsonEnabled)
            {
                // Writes with System.Console directly, so it needs debugEnabled and jsonEnabled
                // but ignores enabled, and it ends the line.
                System.Console.WriteLine(string.Format("[DEBUG] {0}", JsonConvert.SerializeObject(json)));
            }
        }

        public void WriteDebugLine(string msg)
        {
            if (debugEnabled)
            {
                WriteLine(string.Format("[DEBUG] {0}", msg));
            }
        }

        public void WriteDebugLine(string format, params object[] arguments)
        {
            if (debugEnabled)
            {
                WriteLine(string.Format("[DEBUG] {0}", format), arguments);
            }
        }

        public void WriteError(string msg)
        {
            if (enabled) 
            {
                System.Console.Error.Write(msg);
            }
        }

        public void WriteError(string format, params object[] arguments)
        {
            if (enabled)
            {
                System.Console.Error.Write(format, arguments);
            }
        }

        public void WriteErrorJson<T>(T json)
        {
            if (jsonEnabled)
            {
                // Goes to standard error and, like WriteJson, ignores enabled.
                System.Console.Error.WriteLine(JsonConvert.SerializeObject(json));
            }
        }

        public void WriteErrorLine(string msg)
        {
            if (enabled)
            {
                System.Console.Error.WriteLine(msg);
            }
        }

        public void WriteErrorLine(string format, params object[] arguments)
        {
            if (enabled)
            {
                System.Console.Error.WriteLine(format, arguments);
            }
        }

        public void WriteJson<T>(T json)
        {
            if (jsonEnabled)
            {
                System.Console.WriteLine(JsonConvert.SerializeObject(json));
            }
        }

        public void WriteLine(string msg)
        {
            if (enabled)
            {
                System.Console.WriteLine(msg);
            }
        }

        public void WriteLine(string format, params object[] arguments)
        {
            if (enabled)
            {
                System.Console.WriteLine(format, arguments);
            }
        }
    }

    public class DefaultConsoleFactory : IConsoleFactory
    {
        /// <summary>
        /// All flags start false, so a console from an untouched factory writes nothing.
        /// </summary>
        private bool enabled = false;
        private bool debugEnabled = false;
        private bool jsonEnabled = false;

        public bool Enabled { get => enabled; set => enabled = value; }
        public bool DebugEnabled { get => debugEnabled; set => debugEnabled = value; }
        public bool JsonEnabled { get => jsonEnabled; set => jsonEnabled = value; }

        public IConsole GetConsole()
        {
            // Passes the flag values, not the factory, so later setter calls don't reach this
            // console.
            return new DefaultConsole(enabled, debugEnabled, jsonEnabled);
        }
    }
}
