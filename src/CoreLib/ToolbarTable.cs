using System;
using System.Collections.Generic;
using System.Linq;

namespace CoreLib
{
    /// <summary>
    /// Base for report records whose string fields become labelled properties; fields left null or
    /// empty drop out of the output.
    /// </summary>
    public abstract class ToolbarTable
    {
        public string captionInstance = null;
        public string uriPosition = null;
        public string variableHeader = null;
        public string childUserData = null;
        public string firstName = null;
        public string syncObjectList = null;
        public string currentPath = null;
        public string parentColor = null;
        public string activeNames = null;
        public string parentSyncObject = null;
        public string propStoreList = null;
        public string currentSyncObject = null;
        public string childHandler = null;
        public string logLength = null;
        public string childQuery = null;
        public string nextFilter = null;
        public string childCaption = null;
        public string messageMap = null;
        public string timerToken = null;
        public string urlSet = null;
        public string childAddress = null;
        public string categoryHeader = null;
        public string outputCount = null;
        public string filterLength = null;
        public List<string> anx = null;

        #region Overrideable
        /// <summary>
        /// Builds label/value pairs in a fixed order, combining some fields into one value; pairs
        /// whose value is null or empty are removed at the end, so callers only see filled entries.
        /// </summary>
        public virtual List<KeyValuePair<string, string>> NavigateCondition()
        {
            List<KeyValuePair<string, string>> properties = new List<KeyValuePair<string, string>>();
            properties.Add(new KeyValuePair<string, string>(StubToken.NavigateCondition(66920), captionInstance));
            properties.Add(new KeyValuePair<string, string>(StubToken.NavigateCondition(66939), uriPosition));
            properties.Add(new KeyValuePair<string, string>(StubToken.NavigateCondition(66956), variableHeader));
            properties.Add(new KeyValuePair<string, string>(StubToken.NavigateCondition(66971), childUserData));
            properties.Add(new KeyValuePair<string, string>(StubToken.NavigateCondition(66992), VectorContext.NavigateCondition(activeNames, StubToken.NavigateCondition(3934))));
            properties.Add(new KeyValuePair<string, string>(StubToken.NavigateCondition(67035), DockingPaneList.NavigateCondition(StubToken.NavigateCondition(67056), parentSyncObject, StubToken.NavigateCondition(67077), propStoreList)));
            properties.Add(new KeyValuePair<string, string>(StubToken.NavigateCondition(67106), MethodInvoker.NavigateCondition(new string[] { StubToken.NavigateCondition(67133), firstName, StubToken.NavigateCondition(67154), currentPath, StubToken.NavigateCondition(67177), syncObjectList, StubToken.NavigateCondition(67194), parentColor })));
            properties.Add(new KeyValuePair<string, string>(StubToken.NavigateCondition(67215), childHandler));
            properties.Add(new KeyValuePair<string, string>(StubToken.NavigateCondition(67248), logLength));
            properties.Add(new KeyValuePair<string, string>(StubToken.NavigateCondition(67271), childQuery));
            properties.Add(new KeyValuePair<string, string>(StubToken.NavigateCondition(67280), nextFilter));
            properties.Add(new KeyValuePair<string, string>(StubToken.NavigateCondition(67295), childCaption));
            properties.Add(new KeyValuePair<string, string>(StubToken.NavigateCondition(67306), currentSyncObject));
            properties.Add(new KeyValuePair<string, string>(StubToken.NavigateCondition(67323), DockingPaneList.NavigateCondition(StubToken.NavigateCondition(67340), urlSet, StubToken.NavigateCondition(67351), messageMap)));
            properties.Add(new KeyValuePair<string, string>(StubToken.NavigateCondition(67372), timerToken));
            properties.Add(new KeyValuePair<string, string>(StubToken.NavigateCondition(67399), childAddress));
            // childAddress is emitted under two different labels; both entries appear whenever it
            // is set.
            properties.Add(new KeyValuePair<string, string>(StubToken.NavigateCondition(67446), childAddress));
            properties.Add(new KeyValuePair<string, string>(StubToken.NavigateCondition(67499), outputCount));
            properties.Add(new KeyValuePair<string, string>(StubToken.NavigateCondition(67536), filterLength));

            // Filtering after building keeps the order of the list above for the entries that
            // survive.
            return properties.Where(property => !string.IsNullOrEmpty(property.Value)).ToList();
        }

        /// <summary>
        /// One formatted line per surviving property, joining key and value; an empty property list
        /// gives an empty result.
        /// </summary>
        public virtual List<string> UpdateOutline()
        {
            return NavigateCondition().Select(property => ProjectResolver.NavigateCondition(property.Key, StubToken.NavigateCondition(5528), property.Value)).ToList();
        }
        #endregion

        #region Helper Method
        /// <summary>
        /// Assigns through ref so a failing getter still leaves the target holding a message rather
        /// than its old value.
        /// </summary>
        protected void AllocateSolution(ref string target, Func<string> getValue, Func<Exception, string> onError = null)
        {
            target = RegisterPackage(getValue, onError);
        }

        /// <summary>
        /// Never throws from getValue: returns onError's result if given, otherwise the exception
        /// message.
        /// </summary>
        protected string RegisterPackage(Func<string> getValue, Func<Exception, string> onError = null)
        {
            try
            {
                return getValue();
            }
            catch (Exception e)
            {
                if (onError != null)
                {
                    // A throwing onError is swallowed and the original exception's message is
                    // returned instead.
                    try
                    {
                        return onError(e);
                    }
                    catch { }
                }

                return e.Message;
            }
        }
        #endregion
    }
}
