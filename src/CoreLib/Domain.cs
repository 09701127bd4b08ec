/*
 * Declares read-only members that expose a count, a Task, the last status message and a
 * CancellationTokenSource. It also declares four events, each using a different delegate type.
 */
using System.Threading;
using System.Threading.Tasks;

namespace CoreLib
{
    public interface Domain
    {
        int Count { get; }
        Task BatchTask { get; }
        string LastStatusMessage { get; }
        event ClientToken NavigateCondition;
        event MessageHandler UpdateOutline;
        event ErrorHandler AllocateSolution;
        event ClientEventArgs RegisterPackage;
        CancellationTokenSource CancelToken { get; }
    }
}
