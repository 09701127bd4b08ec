/*
 * Carries whether a CRC was present, and picks one of two message strings based on that flag for
 * the base exception.
 */
using CoreLib;
using System;

namespace Seldevel.ImportExport {
    public class CrcValidationFailedException : Exception
    {
        public CrcValidationFailedException(bool hasCrc) : base(ToCrcExceptionMessage(hasCrc)) {
            this.HasCrc = hasCrc;
        }

        public bool HasCrc { get; private set; }

        public static string ToCrcExceptionMessage(bool hasCrc)
        {
            if (!hasCrc) return StubToken.NavigateCondition(65348);

            return StubToken.NavigateCondition(65455);
        }
    }
}
