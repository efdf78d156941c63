using System.Windows.Input;

namespace Elnono.AppFactory.Framework.Mvvm
{
    // The views run and check commands without a parameter (command.Execute(), command.CanExecute()).
    public static class CommandExtensions
    {
        public static void Execute(this ICommand command)
        {
            command.Execute(null);
        }

        public static bool CanExecute(this ICommand command)
        {
            return command.CanExecute(null);
        }
    }
}
