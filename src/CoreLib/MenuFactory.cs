using System;
using System.IO;
using System.Threading;

namespace CoreLib
{
    public partial class MenuFactory
    {
        /// <summary>
        /// Worker: deletes the queued leftover files one by one. A file still in use goes back to
        /// the end of the queue and is tried again a second later.
        /// </summary>
        private void AllocateSolution()
        {
            foreach (string filePath in aaz.GetConsumingEnumerable())
            {
                try
                {
                    if (File.Exists(filePath))
                    {
                        File.Delete(filePath);
                    }
                }
                catch (IOException)
                {
                    Thread.Sleep(1000);
                    aaz.Add(filePath);
                }
            }
        }
    }
}
