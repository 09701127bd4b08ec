/*
 * Defines a mutable value type of four public double fields, which is copied on each assignment.
 */
namespace CoreLib
{
    public struct DockingPaneToken
    {
        public double captionInstance;
        public double uriPosition;
        public double variableHeader;
        public double childUserData;
    }
}
