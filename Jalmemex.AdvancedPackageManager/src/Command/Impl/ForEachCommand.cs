/*
 * Runs its child commands once for each element of a comma-separated list held in a property. For
 * each element it first stores the element under the elementProperty name and then executes every
 * child in order. Example: a collection of 12,13 sets the element to 12 and runs the children,
 * then sets it to 13 and runs them again. When StringUtil.IsEmpty reports the collection empty, no
 * child runs.
 */
using System.Collections.Generic;
using Jalmemex.AdvancedPackageManager.Utilities;

namespace Jalmemex.AdvancedPackageManager.Command.Impl
{
    public class ForEachCommand : AbstractCommand
    {
        public const string NAME = "ForEach";


        public ForEachCommand(CommandContext context, Dictionary<string, string> properties, List<ICommand> commands) : base(context, NAME, properties, commands)
        {
        }

        public override void Execute()
        {
            var collectionProperty = GetProperty<string>("collectionProperty");
            var elementProperty = GetProperty<string>("elementProperty");
            var collection = PropertyManager.GetProperty<string>(collectionProperty);

            if(!StringUtil.IsEmpty(collection))
            {
                var elements = collection.Split(',');

                foreach(var element in elements)
                {
                    PropertyManager.SetProperty(elementProperty, element);

                    foreach (var command in Commands)
                    {
                        console.WriteDebugLine("Execute command with name '{0}' and properties '{1}'", command.Name, command.Properties.ToPrettyString());

                        command.Execute();
                    }
                }
            }
        }
    }
}
