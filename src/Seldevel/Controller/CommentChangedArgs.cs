/*
 * Event arguments marked LocalOnly that carry a changed comment and the CommentAction that
 * describes the change.
 */
using Remoting;
using System;
using Seldevel.Model;

namespace Seldevel.Controller
{
    [ConstructClass( ConstructType.LocalOnly )]
    public class CommentChangedArgs : ICommentChangeArgs
    {
        public CommentChangedArgs()
        {

        }

        public IComment Comment { get; set; }
        public CommentAction Action { get; set; }
    }
}
