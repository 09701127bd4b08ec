/*
 * Message-only exception; SettingsFile throws it when its file-lock wait times out.
 */
using System;

namespace CoreLib
{
    public class QueueToken : Exception
    {
        public QueueToken(string message) : base(message) { }
    }
}
