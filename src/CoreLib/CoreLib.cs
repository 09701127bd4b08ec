/*
 * Turns a workspace XML string into a LegacyWorkspaceState holding targets and summaries, then
 * sets each one's visibility flag. FromXml first reshapes the text with StubToken and
 * ProjectResolver helpers and parses it once. It then uses that parsed document both for
 * XmlSerializer deserialization and for LINQ to XML queries that collect a list of visible IDs.
 * CollectorState supplies the per-summary fields read from XML attributes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;
using System.Xml.Serialization;
using ICSharpCode.SharpZipLib.Zip;
using Seldevel.Controller;
using Seldevel.Model;
using Seldevel.Persistence;
using Seldevel.ViewModel;

namespace CoreLib
{
    /// <summary>
    /// Carries no message; FromXml throws it when the expected nested settings element is absent.
    /// </summary>
    public class CoreException : Exception { }

    [XmlRoot("Workspace")]
    public class LegacyWorkspaceState
    {
        /// <summary>
        /// The xml argument must not be null, since Replace is called on it directly.
        /// </summary>
        public static LegacyWorkspaceState FromXml(string xml)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(LegacyWorkspaceState));

            // Strips every occurrence of one helper-supplied string before the text is reshaped.
            var cleanXmlDoc = xml.Replace(StubToken.NavigateCondition(4699), "");
            // The reshaped text must be well-formed XML, or Parse throws before anything is
            // deserialized.
            var fullName = XDocument.Parse(
                ProjectResolver.NavigateCondition(
                    StubToken.NavigateCondition(4776), cleanXmlDoc, 
                    StubToken.NavigateCondition(4799)));

            var deserializedState = (LegacyWorkspaceState)serializer.Deserialize(fullName.CreateReader());
            // Entries with a null or empty TargetName are dropped, so they never receive a
            // visibility flag.
            deserializedState.Targets.RemoveAll(e => String.IsNullOrEmpty(e.TargetName));

            var originState = fullName.Element(ActivitySettings.NavigateCondition(StubToken.NavigateCondition(4824)))?
                .Element(ActivitySettings.NavigateCondition(StubToken.NavigateCondition(4843)));

            // The null-conditional chain yields null if either level is missing, and both cases
            // throw.
            if (originState == null)
                throw new CoreException();

            // Elements are kept only where the filtering helper accepts one attribute, and a
            // second attribute supplies the ID; null or empty IDs are removed.
            var pp2prefs = fullName.Element(ActivitySettings.NavigateCondition(StubToken.NavigateCondition(4824)))?
                .Element(ActivitySettings.NavigateCondition(StubToken.NavigateCondition(4843)))?
                .Elements(ActivitySettings.NavigateCondition(StubToken.NavigateCondition(4860)))
                .Elements(ActivitySettings.NavigateCondition(StubToken.NavigateCondition(4869)))
                .Elements(ActivitySettings.NavigateCondition(StubToken.NavigateCondition(4869)))
                .Where(e => ConditionDictionary.NavigateCondition(e.Attribute(ActivitySettings.NavigateCondition(StubToken.NavigateCondition(99238)))?.Value, 
                    StubToken.NavigateCondition(63451)))
                .Select(e => e.Attribute(ActivitySettings.NavigateCondition(StubToken.NavigateCondition(99253)))?.Value)
                .Where(e => !String.IsNullOrEmpty(e))
                .ToArray() ?? ReferenceSite.captionInstance;

            foreach (var item in deserializedState.Targets)
            {
                // Matching is exact string equality, and a null UniqueID never matches because
                // nulls were filtered out.
                item.IsVisible = pp2prefs.Contains(item.UniqueID);
            }

            foreach (var item in deserializedState.Summaries)
            {
                item.IsVisible = pp2prefs.Contains(item.UniqueID);
            }
            
            return deserializedState;
        }

        [XmlArrayItem("Target")]
        [XmlArray("Targets")]
        public List<DialogHelper> Targets { get; set; }

        [XmlArrayItem("Summary")]
        [XmlArray("Summaries")]
        public List<CollectorState> Summaries { get; set; }
    }

    public class CollectorState
    {
        [XmlAttribute("TimeGraphTime")]
        public int TimeGraphTime { get; set; }

        [XmlAttribute("SummaryCaption")]
        public string SummaryCaption { get; set; }

        [XmlAttribute("AllTargets")]
        public int AllTargets { get; set; }

        [XmlAttribute("UniqueID")]
        public string UniqueID { get; set; }

        /// <summary>
        /// Has no mapping attribute, so XmlSerializer reads it as a child element, and FromXml
        /// overwrites that value.
        /// </summary>
        public bool IsVisible { get; set; }

        // child stuff
        [XmlArray("TimeGraphs")]
        [XmlArrayItem("TimeGraph")]
        public List<ConnectionStack> TimeGraphs { get; set; }

        [XmlArray("Targets")]
        [XmlArrayItem("Target")]
        public List<CommandLoader> Targets { get; set; }
    }
}
