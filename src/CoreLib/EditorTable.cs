/*
 * Declares a delegate for handlers that receive a single ILicense.
 */
using Seldevel.Licensing;

namespace CoreLib
{
    public delegate void EditorTable(ILicense license);
}
