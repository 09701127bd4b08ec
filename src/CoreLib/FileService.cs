/*
 * Declares a delegate for handlers that receive one ITargetHostChangedArgs value.
 */
using Seldevel.Controller;

namespace CoreLib
{
    public delegate void FileService(ITargetHostChangedArgs args);
}
