/*
 * Declares a delegate for handlers that receive one AlertEvaluationState.
 */
namespace CoreLib
{
    public delegate void GroupFactory(AlertEvaluationState state);
}
