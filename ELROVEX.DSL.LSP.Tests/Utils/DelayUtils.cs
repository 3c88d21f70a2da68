/*
 * Polls a condition every 100 ms until it holds. The condition is checked before the first wait,
 * so one that is already true returns at once. There is no timeout: only the cancellation token
 * ends a wait early, when Task.Delay throws.
 */
namespace ELROVEX.DSL.LSP.Tests.Utils;

public static class DelayUtils
{
    public static async Task DelayUntilAsync<T>(Func<T> valueFunc, Func<T, bool> func, CancellationToken cancellationToken)
    {
        while (true)
        {
            if (func(valueFunc()))
            {
                break;
            }

            await Task.Delay(TimeSpan.FromMilliseconds(100), cancellationToken);
        }
    }

    public static async Task DelayUntilAsync(Func<bool> func, CancellationToken cancellationToken)
    {
        while (true)
        {
            if (func())
            {
                break;
            }

            await Task.Delay(TimeSpan.FromMilliseconds(100), cancellationToken);
        }
    }

    public static Task DelayUntilAsync<T>(this T value, Func<T, bool> func, CancellationToken cancellationToken)
    {
        return DelayUntilAsync(() => value, func, cancellationToken);
    }

    public static Task DelayUntilCountAsync<T>(this IEnumerable<T> value, int count, CancellationToken cancellationToken)
    {
        return DelayUntilAsync(() =>
        {
            try
            {
                // Enumerating a collection that is changed meanwhile can throw
                // InvalidOperationException; that case is read as "not yet" and retried.
                return value.Count() >= count;
            }
            catch (InvalidOperationException)
            {
                return false;
            }
        }, cancellationToken);
    }

    public static Task DelayUntilCountAsync<T>(this ICollection<T> value, int count, CancellationToken cancellationToken)
    {
        // Reads Count directly, without enumerating.
        return DelayUntilAsync(() => value.Count >= count, cancellationToken);
    }
}
