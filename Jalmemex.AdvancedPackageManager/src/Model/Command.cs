/*
 * Holds one named command as a tree node: a string-to-string property map plus a list of child
 * commands of the same type. All three members are plain settable references with no initial
 * values, so each stays null until a caller assigns it.
 */
using Jalmemex.AdvancedPackageManager.Model;
using Jalmemex.AdvancedPackageManager.Utilities;
using System.Collections.Generic;
using System.Text;

namespace Jalmemex.AdvancedPackageManager.Model
{
    public class Command
    {
        private string name;
        private Dictionary<string, string> properties;
        private List<Command> commands;

        public string Name
        {
            get { return name; }
            set { this.name = value; }
        }

        public Dictionary<string, string> Properties
        {
            get { return properties; }
            set { this.properties = value; }
        }

        public List<Command> Commands
        {
            get { return commands; }
            set { this.commands = value; }
        }

        /// <summary>
        /// Writes the type name followed by Name and Properties inside brackets. Child Commands are
        /// left out, so two commands that differ only in their children print the same text.
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(GetType().FullName);
            sb.Append("[");
            StringUtil.Append(sb, "Name", Name).Append(",");
            StringUtil.Append(sb, "Properties", StringUtil.ToPrettyString(Properties));
            sb.Append("]");
            return sb.ToString();
        }
    }
}
