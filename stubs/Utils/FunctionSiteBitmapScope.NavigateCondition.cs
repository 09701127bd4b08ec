// Replaces Utils.FunctionSiteBitmapScope.NavigateCondition (thread helpers): names the current thread; only this member.
using System.Threading;

namespace Utils
{
    public partial class FunctionSiteBitmapScope
    {
        /// <summary>
        /// A thread keeps its first name; later calls leave it unchanged.
        /// </summary>
        public static void NavigateCondition(string name)
        {
            if (Thread.CurrentThread.Name == null)
                Thread.CurrentThread.Name = name;
        }
    }
}
