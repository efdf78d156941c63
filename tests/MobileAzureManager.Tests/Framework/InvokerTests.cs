/*
 * Checks Invoker's safe-call helpers: they return true on success and false on failure, offer a
 * failure first to an optional custom handler and pass it to the registered exception handler only
 * if that handler returns false, and InvokeRepeatOnException retries a failing action while the
 * evaluation callback accepts the exception.
 */
using System;
using System.Threading.Tasks;
using Elnono.AppFactory.Framework.Core;
using Elnono.AppFactory.Framework.Core.ErrorHandling;
using Xunit;

namespace MobileAzureManager.Tests.Framework
{
    [Collection("Mvx")]
    public class InvokerTests
    {
        private readonly RecordingExceptionHandler _handler = FrameworkServices.Register();

        [Fact]
        public async Task InvokeSafe_RunsActionAndReportsSuccess()
        {
            var received = 0;
            Assert.True(await Invoker.InvokeSafe(p => { received = p; return Task.CompletedTask; }, 7));
            Assert.Equal(7, received);
            Assert.Empty(_handler.Handled);
        }

        [Theory]
        [InlineData(true, 0)]
        [InlineData(false, 1)]
        public async Task InvokeSafeAction_FailureGoesToCustomHandlerThenToExceptionHandler(bool customHandles, int commonHandled)
        {
            var error = new InvalidOperationException();
            Exception seen = null;
            // The custom handler's result decides: true keeps the exception from the common
            // handler, false passes it on; either way the call reports failure.
            var ok = await Invoker.InvokeSafeAction(() => throw error, ex => { seen = ex; return Task.FromResult(customHandles); });

            Assert.False(ok);
            Assert.Same(error, seen);
            Assert.Equal(commonHandled, _handler.Handled.Count);
        }

        [Fact]
        public async Task InvokeSafe_WithoutCustomHandler_HandsErrorToExceptionHandler()
        {
            var error = new CommunicationException(CommunicationFailure.Timeout);
            Assert.False(await Invoker.InvokeSafe(() => throw error));
            Assert.Same(error, Assert.Single(_handler.Handled));
        }

        /// <summary>
        /// retries: 3 caps the attempts at three in total: two failures end in success on the third
        /// try, five failures stop after three tries and rethrow, and a rejecting callback rethrows
        /// after the first try.
        /// </summary>
        [Theory]
        [InlineData(2, true, 3, false)]
        [InlineData(5, true, 3, true)]
        [InlineData(5, false, 1, true)]
        public async Task InvokeRepeatOnException_RetriesWhileCallbackAccepts(int failures, bool accept, int expectedTries, bool expectThrow)
        {
            var tries = 0;
            Func<Task> run = () => Invoker.InvokeRepeatOnException(() =>
            {
                if (++tries <= failures) throw new CommunicationException(CommunicationFailure.NoInternet);
                return Task.CompletedTask;
            }, retries: 3, pauseTime: TimeSpan.Zero, evaluationCallback: ex => accept);

            if (expectThrow) await Assert.ThrowsAsync<CommunicationException>(run);
            else await run();
            Assert.Equal(expectedTries, tries);
        }
    }
}
