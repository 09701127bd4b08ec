using Seldevel.Controller;

namespace Seldevel.Model
{
    /// <summary>
    /// A comment and what was done to it, as a collector's CommentsChanged tells it
    /// (CommentChangedArgs).
    /// </summary>
    public interface ICommentChangeArgs
    {
        IComment Comment { get; set; }
        CommentAction Action { get; set; }
    }
}
