using System;
using Trainer;

internal class Command : ICommandExecuteor
{
    private readonly Action action;
    public Command(Action action) { this.action = action; }
    public void Execute() => action();
}
