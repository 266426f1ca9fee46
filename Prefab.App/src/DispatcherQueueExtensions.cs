/*
 * Lets a caller await async work run on a dispatcher queue's thread; the returned task finishes
 * when that work does and carries its exception, or a refusal to queue it.
 */
using Microsoft.UI.Dispatching;

namespace Prefab.App;

internal static class DispatcherQueueExtensions
{
    public static Task EnqueueAsync(this DispatcherQueue queue, Func<Task> work)
    {
        var finished = new TaskCompletionSource();

        var accepted = queue.TryEnqueue(async () =>
        {
            try
            {
                await work();
                finished.SetResult();
            }
            catch (Exception failure)
            {
                finished.SetException(failure);
            }
        });

        // Without this, a refused enqueue would leave the returned task pending forever.
        if (!accepted)
        {
            finished.SetException(new InvalidOperationException("The window is no longer accepting work."));
        }

        return finished.Task;
    }
}
