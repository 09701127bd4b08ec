/*
 * Declares a delegate that produces a string from a FunctionDesigner sender and a row.
 */
namespace CoreLib
{
    public delegate string ConditionFactory(FunctionDesigner sender, RegistryResolver row);
}
