/*
 * Exception that wraps a failed setting parse, storing the parameter name, failing value and
 * expected value in Data; SettingsFile and SerializableSettings collect these.
 */
using System;

namespace CoreLib
{
    public class EditorLoader : Exception
    {
        public EditorLoader(Exception innerException, string paramName, string failedValue, string expectedValue)
            : base(StubToken.NavigateCondition(78177), innerException)
        {
            Data[StubToken.NavigateCondition(78222)] = paramName;
            Data[StubToken.NavigateCondition(78247)] = failedValue;
            Data[StubToken.NavigateCondition(78272)] = expectedValue;
        }
    }
}
