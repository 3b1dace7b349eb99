// Stand-in for the Psf.Threading.Tasks package, which no registry serves: it hands on to the
// framework's ConfigureAwait(false) and Task.Delay.
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;

namespace Psf.Threading.Tasks
{
    public static class TaskAwaitExtensions
    {
        public static ConfiguredTaskAwaitable ConfigureAwaitSafe(this Task task) => task.ConfigureAwait(false);

        public static ConfiguredTaskAwaitable<T> ConfigureAwaitSafe<T>(this Task<T> task) => task.ConfigureAwait(false);
    }

    public static class PlatformTask
    {
        public static Task Delay(int millisecondsDelay, CancellationToken cancellationToken) =>
            Task.Delay(millisecondsDelay, cancellationToken);
    }
}
