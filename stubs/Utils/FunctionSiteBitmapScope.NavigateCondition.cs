<<<<<<< HEAD
// Replaces Utils.FunctionSiteBitmapScope.NavigateCondition (thread helpers): names the calling thread, as the workers that call it first thing expect; only this member.
=======
// Replaces Utils.FunctionSiteBitmapScope.NavigateCondition (thread helpers): names the current thread; only this member.
>>>>>>> i6
using System.Threading;

namespace Utils
{
    public partial class FunctionSiteBitmapScope
    {
        /// <summary>
<<<<<<< HEAD
        /// Gives the current thread the name, so it shows under that name in debuggers and dumps.
        /// </summary>
        public static void NavigateCondition(string threadName)
        {
            Thread.CurrentThread.Name = threadName;
=======
        /// A thread keeps its first name; later calls leave it unchanged.
        /// </summary>
        public static void NavigateCondition(string name)
        {
            if (Thread.CurrentThread.Name == null)
                Thread.CurrentThread.Name = name;
>>>>>>> i6
        }
    }
}
