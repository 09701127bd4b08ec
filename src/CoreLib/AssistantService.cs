/*
 * Declares a string-taking method, a parameterless method, and properties exposing a
 * DeploymentEventArgs and a LiteHtmlSharp container.
 */
namespace CoreLib
{
    public interface AssistantService
    {
        void NavigateCondition(string captionInstance);
        DeploymentEventArgs JSEngine { get; }
        LiteHtmlSharp.Container LiteHtmlContainer { get; }
        void UpdateOutline();
    }
}
