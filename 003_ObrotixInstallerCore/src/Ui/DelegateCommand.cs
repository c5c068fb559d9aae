/*
 * Wraps an async delegate as a WPF ICommand that can always execute; Execute starts the task and
 * returns at once without awaiting it.
 */
namespace Obrotix.InstallerCore.Ui
{
  using System;
  using System.Threading.Tasks;
  using System.Windows.Input;

  public class DelegateCommand : ICommand
  {
    private readonly Func<object, Task> _executeAsyncFunc;

    public DelegateCommand(Func<object, Task> executeAsyncFunc)
    {
      this._executeAsyncFunc = executeAsyncFunc;
    }

    public bool CanExecute(object parameter)
    {
      return true;
    }

    public void Execute(object parameter)
    {
      // With a null delegate, Execute does nothing.
      this._executeAsyncFunc?.Invoke(parameter);
    }

    public event EventHandler? CanExecuteChanged;
  }
}
