/*
 * Holds comment records in memory and stamps each change with a counter, so callers can fetch
 * records changed after a given update number. TreeNodeDictionary is the record, and
 * DialogSettings keeps a list of them and guards it by locking on the list. Add, Update and Delete
 * each give a record a fresh update number. Merge brings in an existing record, raises both
 * counters to at least its values and skips IDs already stored. GetChangesSince returns the
 * stamped records in update-number order.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading;

using Newtonsoft.Json;

using Remoting;

using Seldevel.Model;

namespace CoreLib
{
    /// <summary>
    /// Record as used by all models and controllers.
    /// </summary>
    [ConstructClass(ConstructType.Singleton)]
    public class TreeNodeDictionary : IComment
    {
        private int dbId;
        private long commentId;
        private DateTime date;
        private string contents;
        private long updateNumber;
        private bool deleted;

        public TreeNodeDictionary()
        {
        }

        /// <summary>
        /// CommentID and UpdateNumber stay 0 here; DialogSettings.Create is what assigns both.
        /// </summary>
        public TreeNodeDictionary(DateTime date, string contents)
        {
            Date = date;
            Contents = contents;
        }

        /// <summary>
        /// Copies DbID, Date, Contents and CommentID only, so UpdateNumber starts at 0 and Deleted
        /// at false whatever the source holds.
        /// </summary>
        public TreeNodeDictionary(IComment comment)
        {
            DbID = comment.DbID;
            Date = comment.Date;
            Contents = comment.Contents;
            CommentID = comment.CommentID;
        }

        /// <summary>
        /// DB ID.
        /// </summary>
        public int DbID
        {
            get => dbId;
            set => dbId = value;
        }

        /// <summary>
        /// Comment ID.
        /// </summary>
        public long CommentID
        {
            get => commentId;
            set => commentId = value;
        }

        /// <summary>
        /// Date the comment was added.
        /// </summary>
        public DateTime Date
        {
            get => date;
            set => date = value;
        }

        /// <summary>
        /// Comment contents.
        /// </summary>
        public string Contents
        {
            get => contents;
            set => contents = value;
        }

        /// <summary>
        /// Update number that identifies the version of the Comment.
        /// </summary>
        public long UpdateNumber
        {
            get => updateNumber;
            set => updateNumber = value;
        }

        /// <summary>
        /// Indicates if the Comment was deleted.
        /// </summary>
        public bool Deleted
        {
            get => deleted;
            set => deleted = value;
        }
    }

    /// <summary>
    /// In-memory store of comments with version numbers for synchronization.
    /// </summary>
    public class DialogSettings
    {
        /// <summary>
        /// Highest update number issued or merged; NextUpdateNumber raises it atomically and Merge
        /// can raise it further.
        /// </summary>
        private long lastUpdateNumber;
        private long lastCommentId;

        /// <summary>
        /// Most members lock on this list itself before reading or changing it.
        /// </summary>
        private readonly List<TreeNodeDictionary> comments = new List<TreeNodeDictionary>();

        public DialogSettings()
        {
        }

        public long CurrentUpdateNumber => lastUpdateNumber;

        /// <summary>
        /// Interlocked.Increment returns the new value, so on a fresh store the first call yields
        /// 1; NextCommentId likewise numbers IDs from 1, not 0.
        /// </summary>
        public long NextUpdateNumber() => Interlocked.Increment(ref lastUpdateNumber);

        public long CurrentCommentId => lastCommentId;

        public long NextCommentId() => Interlocked.Increment(ref lastCommentId);


        /// <summary>
        /// The array is a snapshot of the list, but its elements are the stored records, so later
        /// Update calls change what it shows.
        /// </summary>
        public TreeNodeDictionary[] ToArray()
        {
            lock (comments)
            {
                return comments.ToArray();
            }
        }

        public bool Contains(long commentId)
        {
            lock (comments)
                return comments.Any(c => c.CommentID == commentId);
        }

        public IList<TreeNodeDictionary> FindAll(Func<TreeNodeDictionary, bool> predicate)
        {
            lock (comments)
                return comments.Where(predicate).ToList();
        }

        /// <summary>
        /// Cast&lt;T&gt; works only when each record converts to T by reference, for example
        /// IComment or TreeNodeDictionary; any other T makes ToList throw InvalidCastException.
        /// </summary>
        public IList<T> FindAll<T>(Func<TreeNodeDictionary, bool> predicate)
            where T : IComment
        {
            lock (comments)
                return comments.Where(predicate).Cast<T>().ToList();
        }

        /// <summary>
        /// The query gets the live list and runs while the lock is held, so it can read or change
        /// the list without interference.
        /// </summary>
        public TreeNodeDictionary Query(Func<List<TreeNodeDictionary>, TreeNodeDictionary> query)
        {
            lock (comments)
                return query(comments);
        }

        /// <summary>
        /// Counters are raised before the duplicate check, so even a skipped record moves them:
        /// merging ID 7 with update number 12 into a store at 5 and 10 leaves them at 7 and 12.
        /// </summary>
        public void Merge(TreeNodeDictionary comment)
        {
            lock (comments)
            {
                // Update counters
                if (comment.UpdateNumber > lastUpdateNumber)
                    lastUpdateNumber = comment.UpdateNumber;

                if (comment.CommentID > lastCommentId)
                    lastCommentId = comment.CommentID;

                // Duplicates are found by CommentID alone; a match keeps the stored record and
                // drops the incoming one, even if its update number is higher.
                if
                (
                    !comments.Any(c => c.CommentID == comment.CommentID)
                )

                    comments.Add(comment);
            }
        }

        /// <summary>
        /// Create runs inside this lock, and because Monitor locks are reentrant its own lock on
        /// the same list does not block.
        /// </summary>
        public TreeNodeDictionary Add(DateTime date, string contents)
        {
            TreeNodeDictionary d;

            lock (comments)
            {
                d = Create(date, contents);
                comments.Add(d);
            }

            return d;
        }

        /// <summary>
        /// The new record gets the next ID and update number but is not added to the list, so it
        /// stays out of ToArray, Contains and GetChangesSince unless Merge adds it.
        /// </summary>
        public TreeNodeDictionary Create(DateTime date, string contents)
        {
            lock (comments)
                return new TreeNodeDictionary
                {
                    CommentID = NextCommentId(),
                    UpdateNumber = NextUpdateNumber(),
                    Date = date,
                    Contents = contents
                };
        }

        /// <summary>
        /// Returns null for an unknown ID; otherwise the record gets a new update number, is marked
        /// Deleted, is removed from the list and is handed back.
        /// </summary>
        public TreeNodeDictionary Delete(long commentId)
        {
            TreeNodeDictionary retVal;
            lock (comments)
            {
                retVal = comments.FirstOrDefault(c => c.CommentID == commentId);
                if (retVal == null)
                    return null;

                retVal.UpdateNumber = NextUpdateNumber();
                retVal.Deleted = true;
                comments.Remove(retVal);
            }

            return retVal;
        }

        /// <summary>
        /// Returns null for an unknown ID; otherwise changes the stored object in place, so arrays
        /// returned earlier see the new Contents.
        /// </summary>
        public TreeNodeDictionary Update(long commentId, string contents)
        {
            TreeNodeDictionary d;

            lock (comments)
            {
                d = comments.FirstOrDefault(c => c.CommentID == commentId);
                if (d == null)
                    return null;

                d.UpdateNumber = NextUpdateNumber();
                d.Contents = contents;
            }

            return d;
        }

        public int Count => comments.Count;

        public TreeNodeDictionary[] GetChangesSince(long updateNumber)
        {
            // The upper bound is read first, so a number issued after this point waits for a later
            // call. Example: since 3 with stored numbers 2, 5 and 4 and bound 5 returns 4 then 5.
            var maxUpdateNumber = CurrentUpdateNumber;

            List<TreeNodeDictionary> retVal = new List<TreeNodeDictionary>();

            lock (comments)
            {
                foreach (TreeNodeDictionary c in comments)
                    if (c.UpdateNumber > updateNumber && c.UpdateNumber <= maxUpdateNumber)
                        retVal.Add(c);
            }

            return retVal?.OrderBy(a => a.UpdateNumber).ToArray();
        }
    }
}
