/*
 * Declares a delegate that receives a ReferenceContext host and a float latency.
 */
namespace CoreLib
{
    public delegate void ComponentAttribute(ReferenceContext host, float latency);
}
