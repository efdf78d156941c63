/*
 * Checks the command wrappers: synchronous and asynchronous commands run their action only when
 * the can-execute check passes, pass their parameter through, and hand any thrown exception to the
 * registered exception handler instead of letting it escape Execute.
 */
using System;
using System.Threading.Tasks;
using Elnono.AppFactory.Framework.Mvvm;
using Xunit;

namespace MobileAzureManager.Tests.Framework
{
    [Collection("Mvx")]
    public class InvokerCommandTests
    {
        /// <summary>
        /// Each test instance registers a fresh handler, so Handled holds only this test's
        /// exceptions.
        /// </summary>
        private readonly RecordingExceptionHandler _handler = FrameworkServices.Register();

        [Theory]
        [InlineData(true, 1)]
        [InlineData(false, 0)]
        public void InvokerCommand_RunsOnlyWhenItCanExecute(bool canExecute, int expectedRuns)
        {
            var runs = 0;
            var command = new InvokerCommand(() => runs++, () => canExecute);

            Assert.Equal(canExecute, command.CanExecute(null));
            command.Execute(null);
            Assert.Equal(expectedRuns, runs);
        }

        [Fact]
        public void InvokerCommand_HandsFailureToExceptionHandler()
        {
            var error = new InvalidOperationException();
            new InvokerCommand<string>(s => throw error).Execute("x");
            Assert.Same(error, Assert.Single(_handler.Handled));
        }

        [Theory]
        [InlineData(5, 5)]
        [InlineData(-1, 0)]
        public void InvokerCommandAsyncOfT_PassesParameterWhenItCanExecute(int parameter, int expected)
        {
            var received = 0;
            var command = new InvokerCommandAsync<int>(p => { received = p; return Task.CompletedTask; }, p => p > 0);
            command.Execute(parameter);
            Assert.Equal(expected, received);
        }

        [Fact]
        public async Task InvokerCommandAsync_RunsThroughInvoker()
        {
            var gate = new TaskCompletionSource<bool>();
            var error = new InvalidOperationException();
            // Execute returns before the action finishes; the gate keeps the action suspended, so
            // the handler must still be empty here.
            new InvokerCommandAsync(async () => { await gate.Task; throw error; }).Execute(null);
            Assert.Empty(_handler.Handled);

            gate.SetResult(true);
            // Polls for up to about one second (100 tries of 10 ms) for the failure to arrive
            // asynchronously.
            for (var i = 0; i < 100 && _handler.Handled.Count == 0; i++) await Task.Delay(10);
            Assert.Same(error, Assert.Single(_handler.Handled));
        }
    }
}
