namespace Jalmemex.AdvancedPackageManager.Utilities.Console
{
    /// <summary>
    /// Hands out the console bound in <see cref="StaticConsoleBinder"/>.
    /// </summary>
    public static class ConsoleFactory
    {
        public static IConsole GetConsole()
        {
            return StaticConsoleBinder.GetInstance().GetConsole();
        }
    }
}
