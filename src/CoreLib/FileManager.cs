/*
 * Holds a byte payload together with cleanup callbacks that NavigateCondition runs in list order.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace CoreLib
{
    public class FileManager
    {
        private readonly byte[] zipData;
        private readonly List<Action> cleanupActions = new List<Action>();

        public FileManager(byte[] data, IEnumerable<Action> cleanupActions)
        {
            zipData = data;
            this.cleanupActions.AddRange(cleanupActions);
        }

        public byte[] ZipData => zipData;

        public void NavigateCondition()
        {
            var exceptions = new List<Exception>();

            // Every action runs even after earlier failures; a single failure is rethrown as is,
            // and several are wrapped in one AggregateException.
            foreach (var action in cleanupActions)
            {
                try
                {
                    action();
                }
                catch (Exception ex)
                {
                    exceptions.Add(ex);
                }
            }

            if (exceptions.Count == 1)
                throw exceptions.First();
            if (exceptions.Any())
                throw new AggregateException(exceptions);
        }
    }
}
