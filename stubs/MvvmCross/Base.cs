// Replacement of MvvmCross (main-thread dispatcher): runs work on the synchronization context captured at setup; written from the callers in this repo.
using System;
using System.Threading;
using System.Threading.Tasks;

namespace MvvmCross.Base
{
    public interface IMvxMainThreadDispatcher
    {
        bool RequestMainThreadAction(Action action, bool maskExceptions = true);
        bool IsOnMainThread { get; }
    }

    public interface IMvxMainThreadAsyncDispatcher
    {
        Task ExecuteOnMainThreadAsync(Action action, bool maskExceptions = true);
        Task ExecuteOnMainThreadAsync(Func<Task> action, bool maskExceptions = true);
    }

    /// <summary>
    /// Posts to the given context (the UI thread's); runs inline when already on it or when there
    /// is none. Masked exceptions are written to stderr and swallowed.
    /// </summary>
    public class MvxMainThreadAsyncDispatcher : IMvxMainThreadDispatcher, IMvxMainThreadAsyncDispatcher
    {
        private readonly SynchronizationContext _context;

        public MvxMainThreadAsyncDispatcher(SynchronizationContext context)
        {
            _context = context;
        }

        public bool IsOnMainThread => _context == null || SynchronizationContext.Current == _context;

        public bool RequestMainThreadAction(Action action, bool maskExceptions = true)
        {
            ExecuteOnMainThreadAsync(action, maskExceptions);
            return true;
        }

        public Task ExecuteOnMainThreadAsync(Action action, bool maskExceptions = true)
            => ExecuteOnMainThreadAsync(() => { action(); return Task.CompletedTask; }, maskExceptions);

        public Task ExecuteOnMainThreadAsync(Func<Task> action, bool maskExceptions = true)
        {
            if (IsOnMainThread)
                return Run(action, maskExceptions);
            var done = new TaskCompletionSource<object>(TaskCreationOptions.RunContinuationsAsynchronously);
            _context.Post(async _ =>
            {
                try
                {
                    await Run(action, maskExceptions);
                    done.SetResult(null);
                }
                catch (Exception ex)
                {
                    done.SetException(ex);
                }
            }, null);
            return done.Task;
        }

        private static async Task Run(Func<Task> action, bool maskExceptions)
        {
            try
            {
                await action();
            }
            catch (Exception ex) when (maskExceptions)
            {
                Console.Error.WriteLine($"Exception on the main thread: {ex}");
            }
        }
    }
}
