/*
 * The command a hotkey runs.
 */
namespace Trainer
{
    internal interface ICommandExecuteor
    {
        void Execute();
    }
}
