namespace CoreLib
{
    /// <summary>
    /// Known only as the target of the cast helper DialogEventArgs; no other code of the project
    /// names it, so it has no members.
    /// </summary>
    public class ProjectContext
    {
    }
}
