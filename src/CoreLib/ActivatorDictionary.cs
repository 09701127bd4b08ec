/*
 * Declares a data reader contract that adds one read-only bool property to IDataReader.
 */
using System;
using System.Collections.Generic;
using System.Data;

namespace CoreLib
{
    public interface ActivatorDictionary : IDataRecord, IDisposable, IDataReader, System.Collections.IEnumerable
    {
        bool NavigateCondition { get; }
    }
}
