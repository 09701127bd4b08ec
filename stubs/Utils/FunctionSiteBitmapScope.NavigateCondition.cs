// Replaces Utils.FunctionSiteBitmapScope.NavigateCondition (thread helpers): names the calling thread, as the workers that call it first thing expect; only this member.
using System.Threading;

namespace Utils
{
    public partial class FunctionSiteBitmapScope
    {
        /// <summary>
        /// Gives the current thread the name, so it shows under that name in debuggers and dumps.
        /// </summary>
        public static void NavigateCondition(string threadName)
        {
            Thread.CurrentThread.Name = threadName;
        }
    }
}
