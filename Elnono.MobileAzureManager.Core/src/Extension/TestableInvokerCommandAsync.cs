namespace Elnono.MobileAzureManager.Core.Extension
{
    using System;
    using System.Threading.Tasks;
    using AppFactory.Framework.Mvvm;

    /// <summary>
    /// For WinRT Testing the CanExecution of the command.
    /// </summary>
    public class TestableInvokerCommandAsync : InvokerCommandAsync
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="TestableInvokerCommandAsync" /> class.
        /// </summary>
        /// <param name="action">The action.</param>
        public TestableInvokerCommandAsync(Func<Task> action)
            : base(action)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TestableInvokerCommandAsync"/> class.
        /// </summary>
        /// <param name="action">The action.</param>
        /// <param name="maxConcurrentExecution">The max concurrent execution.</param>
        public TestableInvokerCommandAsync(Func<Task> action, int maxConcurrentExecution)
            : base(action, maxConcurrentExecution)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TestableInvokerCommandAsync" /> class.
        /// </summary>
        /// <param name="action">The action.</param>
        /// <param name="canExecute">The can execute.</param>
        /// <param name="maxConcurrentExecution">The max concurrent execution.</param>
        public TestableInvokerCommandAsync(Func<Task> action, Func<bool> canExecute, int maxConcurrentExecution = int.MaxValue)
            : base(action, canExecute, maxConcurrentExecution)
        {
        }

        /// <summary>
        /// Executes this instance.
        /// </summary>
        public Task Execute()
        {
            // The stored action runs directly, so CanExecute and the concurrency limit passed to
            // the base constructor are bypassed. Tests can therefore await the action itself.
            return this.Action.Invoke();
        }
    }

    /// <summary>
    /// For WinRT Testing the CanExecution of the command.
    /// </summary>
    public class TestableInvokerCommandAsync<T> : InvokerCommandAsync<T>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="TestableInvokerCommandAsync{T}" /> class.
        /// </summary>
        /// <param name="action">The action.</param>
        public TestableInvokerCommandAsync(Func<T, Task> action)
            : base(action)
        {

        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TestableInvokerCommandAsync{T}"/> class.
        /// </summary>
        /// <param name="action">The action.</param>
        /// <param name="maxConcurrentExecution">The max concurrent execution.</param>
        public TestableInvokerCommandAsync(Func<T, Task> action, int maxConcurrentExecution)
            : base(action, maxConcurrentExecution)
        {

        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TestableInvokerCommandAsync{T}" /> class.
        /// </summary>
        /// <param name="action">The action.</param>
        /// <param name="canExecute">The can execute.</param>
        /// <param name="maxConcurrentExecution">The max concurrent execution.</param>
        public TestableInvokerCommandAsync(Func<T, Task> action, Func<T, bool> canExecute, int maxConcurrentExecution = int.MaxValue)
            : base(action, canExecute, maxConcurrentExecution)
        {

        }

        /// <summary>
        /// Executes with the specified args.
        /// </summary>
        /// <param name="args">The args.</param>
        public Task Execute(T args)
        {
            // The same as the non-generic Execute: the action runs with args, and the canExecute
            // predicate and concurrency limit are not consulted.
            return this.Action.Invoke(args);
        }
    }
}
