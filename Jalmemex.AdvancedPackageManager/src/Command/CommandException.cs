/*
 * Thrown by commands, for example for a missing required property, and carries only a message.
 */
using System;

namespace Jalmemex.AdvancedPackageManager.Command
{
    public class CommandException : Exception
    {
        public CommandException(string message) : base(message)
        {
        }
    }
}
