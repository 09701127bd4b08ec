/*
 * Scores how alike two strings are. Both are stripped by a regular expression and lower-cased.
 * Their Levenshtein edit distance is computed with a full dynamic-programming matrix, and that
 * distance is turned into a fraction of the longer string's length.
 */
using System;

namespace CoreLib
{
    public static class BuilderSite
    {
        /// <summary>
        /// Deletes every match of the pattern returned by StubToken.NavigateCondition, and that
        /// pattern is fetched again on each call.
        /// </summary>
        private static string RemoveWhitespace(string value) =>
            System.Text.RegularExpressions.Regex.Replace(value, StubToken.NavigateCondition(58396), "");

        /// <summary>
        /// Calculates two strings' similarity percentage (0 to 1) based on the Levenshtein distance.
        /// Whitespace is removed.
        /// </summary>
        public static float UpdateOutline(string first, string second)
        {
            var s1 = RemoveWhitespace(first).ToLowerInvariant();
            var s2 = RemoveWhitespace(second).ToLowerInvariant();
            // The distance compares characters exactly, so the lower-casing above is what makes
            // the score case-insensitive.
            int stepsToTransform = LevenshteinDistance(s1, s2);
            // Worked example: "kitten" and "sitting" are 3 edits apart and the longer has 7
            // characters, so the score is (7 - 3) / 7 ≈ 0.571. Identical strings score 1, and
            // since the distance never exceeds the longer length the score never drops below 0.
            return (float)(System.Math.Max(s1.Length, s2.Length) - stepsToTransform) / System.Math.Max(s1.Length, s2.Length);
        }

        /// <summary>
        /// Calculates the Levenshtein distance between two strings.
        /// Case sensitive.
        /// <see cref="https://www.dotnetperls.com/levenshtein"/>
        /// </summary>
        private static int LevenshteinDistance(string source, string target)
        {
            int sourceLength = source.Length;
            int targetLength = target.Length;

            // Step 1.
            if (sourceLength == 0)
            {
                // An empty source needs one insertion per target character, and the empty target
                // case below mirrors this.
                return targetLength;
            }

            // Step 2.
            if (targetLength == 0)
            {
                return sourceLength;
            }

            // Step 3.
            var maxtrix = new int[sourceLength + 1, targetLength + 1];

            // Step 4.
            for (var i = 0; i <= sourceLength; maxtrix[i, 0] = i++) { }
            // Row 0 and column 0 hold the cost of turning a prefix into the empty string, which is
            // its length, and every inner cell builds on them.
            for (var j = 0; j <= targetLength; maxtrix[0, j] = j++) { }

            // Step 5.
            for (var i = 1; i <= sourceLength; i++)
            {
                // Step 6.
                for (var j = 1; j <= targetLength; j++)
                {
                    // Step 7.
                    // Ternary operator.
                    var cost = target[j - 1] == source[i - 1] ? 0 : 1;

                    // Step 8.
                    // Smallest of three adjacent cells.
                    int above = maxtrix[i - 1, j] + 1;
                    int inverse = maxtrix[i, j - 1] + 1;
                    // Cell [i, j] is the distance between the first i source characters and the
                    // first j target characters, reached by a deletion from above, an insertion
                    // from the left, or a match or substitution from the diagonal.
                    int diagonal = maxtrix[i - 1, j - 1] + cost;

                    maxtrix[i, j] = System.Math.Min(System.Math.Min(above, inverse), diagonal);
                }
            }

            // The bottom-right cell covers both whole strings.
            return maxtrix[sourceLength, targetLength];
        }

    }
}
