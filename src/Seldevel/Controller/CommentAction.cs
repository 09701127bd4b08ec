namespace Seldevel.Controller
{
    /// <summary>
    /// What a comment update asks the collector to do with the comment it carries.
    /// </summary>
    public enum CommentAction
    {
        /// <summary>A new comment made here; the collector gives it its ID.</summary>
        Create,
        /// <summary>A comment that already has an ID elsewhere, added as it is.</summary>
        Insert,
        Update,
        Delete
    }
}
