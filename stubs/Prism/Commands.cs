// Stand-in for Prism (Prism.Commands), written from the program's calls: an ICommand over a delegate.
using System;
using System.Windows.Input;

namespace Prism.Commands;

public class DelegateCommand : ICommand
{
    private readonly Action _execute;

    public DelegateCommand(Action executeMethod) => _execute = executeMethod ?? throw new ArgumentNullException(nameof(executeMethod));

    /// <summary>Never raised: the command can always run.</summary>
    public event EventHandler CanExecuteChanged { add { } remove { } }

    public void Execute() => _execute();

    bool ICommand.CanExecute(object parameter) => true;
    void ICommand.Execute(object parameter) => Execute();
}
