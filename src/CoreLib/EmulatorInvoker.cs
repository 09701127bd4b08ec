/*
 * Plain mutable holder of a string, a ReferenceContext and an enabled flag, with no behavior.
 */
namespace CoreLib
{
    public class EmulatorInvoker
    {
        public string Value;
        public ReferenceContext Context;
        public bool Enabled;
    }
}
