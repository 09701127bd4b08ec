/*
 * Carries one target's settings as a plain record that XmlSerializer maps to attributes of a
 * single element, plus a nested list of ConnectionStack items. It also exposes one derived string
 * computed from UniqueID. Apart from that method, every member is a field-backed property with no
 * checks, so values pass through XML unchanged.
 */
using System.Collections.Generic;
using System.Net;
using System.Xml.Serialization;
using Utils;

namespace CoreLib
{
    public class DialogHelper
    {
        private string _targetName;
        private string _iP;
        private string _dNS;
        private int _traceCount;
        private string _focusPeriod;
        private int _traceInterval;
        private string _uniqueSaveName;
        private string _config;
        private string _uniqueID;
        private bool _isVisible;
        private bool _targetPaused;
        private string _workspaceDataFile;
        private string _targetSpecificAlerts;
        private List<ConnectionStack> _timeGraphs;

        [XmlAttribute("TargetName")]
        public string TargetName { get => _targetName; set => _targetName = value; }
        [XmlAttribute("IP")]
        public string IP { get => _iP; set => _iP = value; }
        [XmlAttribute("DNS")]
        public string Dns { get => _dNS; set => _dNS = value; }
        [XmlAttribute("TraceCount")]
        public int TraceCount { get => _traceCount; set => _traceCount = value; }
        [XmlAttribute("FocusPeriod")]
        public string FocusPeriod { get => _focusPeriod; set => _focusPeriod = value; }
        [XmlAttribute("TraceInterval")]
        public int TraceInterval { get => _traceInterval; set => _traceInterval = value; }
        [XmlAttribute("UniqueSaveName")]
        public string UniqueSaveName { get => _uniqueSaveName; set => _uniqueSaveName = value; }
        [XmlAttribute("Config")]
        public string Config { get => _config; set => _config = value; }
        [XmlAttribute("UniqueID")]
        public string UniqueID { get => _uniqueID; set => _uniqueID = value; }
        /// <summary>
        /// This public property has no XmlAttribute marker, so XmlSerializer writes it as an
        /// IsVisible child element rather than as an attribute.
        /// </summary>
        public bool IsVisible { get => _isVisible; set => _isVisible = value; }
        [XmlAttribute("TargetPaused")]
        public bool TargetPaused { get => _targetPaused; set => _targetPaused = value; }
        [XmlAttribute("WorkspaceDataFile")]
        public string WorkspaceDataFile { get => _workspaceDataFile; set => _workspaceDataFile = value; }
        [XmlAttribute("TargetSpecificAlerts")]
        public string TargetSpecificAlerts { get => _targetSpecificAlerts; set => _targetSpecificAlerts = value; }
        /// <summary>
        /// This list is serialized as a TimeGraphs wrapper element with one TimeGraph child for
        /// each ConnectionStack item.
        /// </summary>
        [XmlArray("TimeGraphs")]
        [XmlArrayItem("TimeGraph")]
        public List<ConnectionStack> TimeGraphs { get => _timeGraphs; set => _timeGraphs = value; }

        /// <summary>
        /// Passes UniqueID to PackageListBitmapScope.ExtractTemplate and returns that result's
        /// ToString(), so the value depends only on UniqueID at call time.
        /// </summary>
        public string NavigateCondition()
        {
            return PackageListBitmapScope.ExtractTemplate(UniqueID).ToString();
        }
    }
}
