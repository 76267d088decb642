// Stand-in for MvvmCross commands: MvxCommand(+<T>) and MvxAsyncCommand(+<T>) with CanExecute, cancellation and the
// concurrency switch.
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;

namespace MvvmCross.Commands
{
    /// <summary>
    /// Unlike MvvmCross, whose IMvxCommand also declares RaiseCanExecuteChanged and a parameterless
    /// CanExecute, this interface declares only Execute. RaiseCanExecuteChanged is protected on
    /// MvxCommandBase here, so code outside a command cannot raise CanExecuteChanged.
    /// </summary>
    public interface IMvxCommand : ICommand
    {
        void Execute();
    }

    public interface IMvxCommand<T> : IMvxCommand
    {
        void Execute(T parameter);
        bool CanExecute(T parameter);
    }

    public interface IMvxAsyncCommand : IMvxCommand
    {
        Task ExecuteAsync(object parameter = null);
        void Cancel();
    }

    public interface IMvxAsyncCommand<T> : IMvxCommand<T>
    {
        Task ExecuteAsync(T parameter);
        void Cancel();
    }

    /// <summary>Shared ICommand plumbing; a command parameter of the wrong type or null becomes default(T).</summary>
    public abstract class MvxCommandBase
    {
        public event EventHandler CanExecuteChanged;

        protected void RaiseCanExecuteChanged() => CanExecuteChanged?.Invoke(this, EventArgs.Empty);

        protected static T Convert<T>(object parameter) => parameter is T value ? value : default;
    }

    public class MvxCommand : MvxCommandBase, IMvxCommand
    {
        private readonly Action _execute;
        private readonly Func<bool> _canExecute;

        public MvxCommand(Action execute, Func<bool> canExecute = null)
        {
            _execute = execute;
            _canExecute = canExecute;
        }

        public bool CanExecute() => _canExecute == null || _canExecute();
        public bool CanExecute(object parameter) => CanExecute();

        public void Execute()
        {
            if (CanExecute())
                _execute();
        }

        public void Execute(object parameter) => Execute();
    }

    public class MvxCommand<T> : MvxCommandBase, IMvxCommand<T>
    {
        private readonly Action<T> _execute;
        private readonly Func<T, bool> _canExecute;

        public MvxCommand(Action<T> execute, Func<T, bool> canExecute = null)
        {
            _execute = execute;
            _canExecute = canExecute;
        }

        public bool CanExecute(T parameter) => _canExecute == null || _canExecute(parameter);

        public void Execute(T parameter)
        {
            if (CanExecute(parameter))
                _execute(parameter);
        }

        public void Execute() => Execute(default(T));
        bool ICommand.CanExecute(object parameter) => CanExecute(Convert<T>(parameter));
        void ICommand.Execute(object parameter) => Execute(Convert<T>(parameter));
    }

    /// <summary>
    /// Runs one execution at a time unless concurrency is allowed; Cancel cancels the running execution's token and
    /// leaves the command idle.
    /// </summary>
    public abstract class MvxAsyncCommandBase : MvxCommandBase
    {
        private readonly bool _allowConcurrentExecutions;
        private readonly object _gate = new object();
        private CancellationTokenSource _cts;
        private int _running;

        protected MvxAsyncCommandBase(bool allowConcurrentExecutions)
        {
            _allowConcurrentExecutions = allowConcurrentExecutions;
        }

        protected bool Idle => _allowConcurrentExecutions || _running == 0;

        public void Cancel()
        {
            lock (_gate)
            {
                _cts?.Cancel();
                _cts = null;
                _running = 0;
            }
            RaiseCanExecuteChanged();
        }

        /// <summary>Exceptions end up in the returned task, never thrown synchronously.</summary>
        protected async Task Run(Func<CancellationToken, Task> execute)
        {
            CancellationTokenSource cts;
            lock (_gate)
            {
                if (!Idle)
                    return;
                _running++;
                cts = _cts ??= new CancellationTokenSource();
            }
            RaiseCanExecuteChanged();
            try
            {
                await execute(cts.Token);
            }
            finally
            {
                lock (_gate)
                {
                    if (_cts == cts)
                    {
                        _running = Math.Max(0, _running - 1);
                        if (_running == 0)
                            _cts = null;
                    }
                }
                RaiseCanExecuteChanged();
            }
        }
    }

    public class MvxAsyncCommand : MvxAsyncCommandBase, IMvxAsyncCommand
    {
        private readonly Func<CancellationToken, Task> _execute;
        private readonly Func<bool> _canExecute;

        public MvxAsyncCommand(Func<Task> execute, Func<bool> canExecute = null, bool allowConcurrentExecutions = false)
            : this(_ => execute(), canExecute, allowConcurrentExecutions)
        {
        }

        public MvxAsyncCommand(Func<CancellationToken, Task> execute, Func<bool> canExecute = null, bool allowConcurrentExecutions = false)
            : base(allowConcurrentExecutions)
        {
            _execute = execute;
            _canExecute = canExecute;
        }

        public bool CanExecute() => Idle && (_canExecute == null || _canExecute());
        public bool CanExecute(object parameter) => CanExecute();
        public Task ExecuteAsync(object parameter = null) => CanExecute() ? Run(_execute) : Task.CompletedTask;
        public void Execute() => ExecuteAsync();
        public void Execute(object parameter) => ExecuteAsync();
    }

    public class MvxAsyncCommand<T> : MvxAsyncCommandBase, IMvxAsyncCommand<T>
    {
        private readonly Func<T, CancellationToken, Task> _execute;
        private readonly Func<T, bool> _canExecute;

        public MvxAsyncCommand(Func<T, Task> execute, Func<T, bool> canExecute = null, bool allowConcurrentExecutions = false)
            : this((p, _) => execute(p), canExecute, allowConcurrentExecutions)
        {
        }

        public MvxAsyncCommand(Func<T, CancellationToken, Task> execute, Func<T, bool> canExecute = null, bool allowConcurrentExecutions = false)
            : base(allowConcurrentExecutions)
        {
            _execute = execute;
            _canExecute = canExecute;
        }

        public bool CanExecute(T parameter) => Idle && (_canExecute == null || _canExecute(parameter));
        public Task ExecuteAsync(T parameter) => CanExecute(parameter) ? Run(token => _execute(parameter, token)) : Task.CompletedTask;
        public void Execute(T parameter) => ExecuteAsync(parameter);
        public void Execute() => ExecuteAsync(default(T));
        bool ICommand.CanExecute(object parameter) => CanExecute(Convert<T>(parameter));
        void ICommand.Execute(object parameter) => ExecuteAsync(Convert<T>(parameter));
    }
}
