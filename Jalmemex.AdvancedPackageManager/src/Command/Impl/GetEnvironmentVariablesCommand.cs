/*
 * Copies every environment variable of the process into the property manager under a key made of
 * env, a dot and the variable name, so PATH becomes env.PATH. Each pair is also written to the
 * debug console. Values are passed on as the untyped objects the environment table returns.
 */
using System.Collections;
using System.Collections.Generic;

namespace Jalmemex.AdvancedPackageManager.Command.Impl
{
    public class GetEnvironmentVariablesCommand: AbstractCommand
    {
        const string ENV_PREFIX = "env";

        public const string NAME = "GetEnvironmentVariables";


        public GetEnvironmentVariablesCommand(CommandContext context, Dictionary<string, string> properties, List<ICommand> commands) : base(context, NAME, properties, commands)
        {
        }

        public override void Execute()
        {
            console.WriteDebugLine("Get environment variables");

            var propertyManager = Context.PropertyManager;

            foreach (DictionaryEntry envVariable in System.Environment.GetEnvironmentVariables())
            {
                console.WriteDebugLine("{0}.{1}={2}", ENV_PREFIX, envVariable.Key, envVariable.Value);

                propertyManager.SetProperty($"{ENV_PREFIX}.{envVariable.Key}", envVariable.Value);
            }
        }
    }
}
