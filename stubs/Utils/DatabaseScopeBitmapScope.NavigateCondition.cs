// Replaces Utils.DatabaseScopeBitmapScope.NavigateCondition (text helpers): tidies a display text; only this member.
namespace Utils
{
    public partial class DatabaseScopeBitmapScope
    {
        /// <summary>
        /// Returns the text without leading and trailing white space; null gives an empty text.
        /// </summary>
        public static string NavigateCondition(string text)
        {
            return text == null ? string.Empty : text.Trim();
        }
    }
}
