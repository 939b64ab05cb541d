/*
 * Contract for one executable step: a name, its string properties and an Execute call.
 */
using System.Collections.Generic;

namespace Jalmemex.AdvancedPackageManager.Command
{
    public interface ICommand
    {
        string Name { get; }
        Dictionary<string, string> Properties { get; }

        void Execute();
    }
}
