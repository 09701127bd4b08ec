/*
 * Declares two methods, one returning an IPAddress and one returning an unsigned 16-bit number.
 */
using System.Net;

namespace CoreLib
{
    public interface CommandCollection
    {
        IPAddress NavigateCondition();
        ushort UpdateOutline();
    }
}
