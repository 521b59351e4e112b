/*
 * Wraps either a synchronous or a task-returning delegate as an ICommand, with an optional
 * predicate that decides whether it may run. The parameterless constructors adapt their delegates
 * into ones that ignore the parameter, then chain to the constructors that store execute or
 * asyncExecute. Execute runs the synchronous delegate directly. For an async delegate it starts
 * the task and stores it in LastExecutionStatus. A continuation then clears IsExecuting, unwraps
 * any fault and passes it to HandleException, which logs it and shows an error alert through a
 * dialog service resolved from the container.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Splat;
using Acr.UserDialogs;
using TinyIoC;
using System.Runtime.CompilerServices;
using DalleVik.Portable.Services;

namespace DalleVik.Portable
{
    public class CommandEx : ICommand, IEnableLogger, IMessenger
    {
        readonly Action<object> execute;
        readonly Func<object, Task> asyncExecute;
        readonly Func<object, bool> canExecute;
        string commandName;

        public CommandEx(Action execute, [CallerMemberName] string commandName = null)
            : this(_ => execute(), commandName)
        {
        }

        public CommandEx(Action execute, string commandName, string sourceFile, int lineNumber)
            : this(execute, commandName)
        {
        }

        public CommandEx(Action execute, Func<bool> canExecute, [CallerMemberName] string commandName = null) 
            : this(_ => execute(), _ => canExecute(), commandName)
        {
        }

        public CommandEx(Action<object> execute, [CallerMemberName] string commandName = null)
        {
            this.commandName = commandName;

            this.execute = execute;
            // Starts as an already completed task, so ExecuteAsync on a command built this way
            // returns a finished task.
            LastExecutionStatus = Task.Delay(0);
        }

        /// <summary>
        /// Leaves LastExecutionStatus null, so ExecuteAsync falls back to Task.CompletedTask for
        /// commands built here.
        /// </summary>
        public CommandEx(Action<object> execute, Func<object, bool> canExecute, [CallerMemberName] string commandName = null) 
        {
            this.commandName = commandName;

            this.execute = execute;
            this.canExecute = canExecute;
        }

        /// <summary>
        /// A null predicate is passed on as null rather than wrapped, so CanExecute then reports
        /// true for every parameter.
        /// </summary>
        public CommandEx(Func<Task> asyncExecute, Func<bool> canExecute = null, [CallerMemberName] string commandName = null) :
            this(_ => asyncExecute(),
                canExecute == null ? default(Func<object, bool>) : _ => canExecute(),
                commandName)
        {
        }

        public CommandEx(Func<object, Task> asyncExecute, Func<object, bool> canExecute = null, [CallerMemberName] string commandName = null)
        {
            this.commandName = commandName;

            this.asyncExecute = asyncExecute;
            if (canExecute != null)
                this.canExecute = canExecute;
        }

        public string CommandName { get { return commandName; } set { commandName = value; } }

        public event EventHandler CanExecuteChanged;

        public Task LastExecutionStatus { get; private set; }

        public bool IsExecuting { get; private set; }

        public Exception LastExecutionException { get; private set; }

        /// <summary>
        /// Raises CanExecuteChanged so listeners can query CanExecute again after the predicate's
        /// inputs have changed.
        /// </summary>
        public void ChangeCanExecute()
        {
            var changed = CanExecuteChanged;
            if (changed != null)
                changed(this, EventArgs.Empty);
        }

        public bool CanExecute(object parameter)
        {
            return canExecute == null || canExecute(parameter);
        }

        public async void Execute(object parameter = null)
        {
            if (asyncExecute != null)
            {
                IsExecuting = true;

                // Assigned before the first await, so the new task is already stored when this
                // async void method returns control to ExecuteAsync, which returns that task.
                LastExecutionStatus = asyncExecute(parameter);
                LastExecutionStatus.ContinueWith(_ => {
                    IsExecuting = false;
                    // GetBaseException unwraps the AggregateException, so the stored exception,
                    // the log and the alert show the innermost error.
                    LastExecutionException = _.Exception != null ? _.Exception.GetBaseException() : null;

                    //use fault handler
                    if (_.IsFaulted)
                        HandleException(LastExecutionException, parameter);
                });

                try
                {
                    await LastExecutionStatus.ConfigureAwait(false);
                }
                catch (Exception)
                {
                    // Faults are logged and alerted by the continuation above.
                }
            }
            else
                execute(parameter);
        }

        public Task ExecuteAsync(object parameter = null)
        {
            Execute(parameter);
            return LastExecutionStatus ?? Task.CompletedTask;
        }

        void HandleException(Exception ex, object parameter)
        {
            LastExecutionException = ex;

            // The parameter appears in the log text only when one was passed.
            if (parameter != null)
                this.Log().ErrorException(String.Format("Exception in {0} (with param: {1})", commandName, parameter), ex);
            else
                this.Log().ErrorException(String.Format("Exception in {0}", commandName), ex);

            Alert(String.Format("Exception in {0}: {1}", commandName, ex.Message));
        }

        void Alert(string message)
        {
            // Resolved from the current container on every alert; any loading indicator is
            // dismissed before the alert titled Error is shown.
            var dialogs = TinyIoCContainer.Current.Resolve<IUserDialogs>();
            dialogs.HideLoading();
            dialogs.Alert(message, "Error");
        }
    }
}
