/*
 * Carries the data of one change notification in four freely settable properties, and
 * ToolboxStream passes instances unchanged to RegisterPackage listeners.
 */
using System.Net.NetworkInformation;
using Seldevel.Controller;

namespace CoreLib
{
    public class TreeNodeEditor
    {
        private ConfigStack type;
        private GroupToken item;
        private int index;
        private long sentinelId;

        public TreeNodeEditor() { }

        public ConfigStack Type
        {
            get { return type; }
            set { type = value; }
        }

        public GroupToken Item
        {
            get { return item; }
            set { item = value; }
        }

        /// <summary>
        /// Index and SentinelID stay zero until a producer sets them.
        /// </summary>
        public int Index
        {
            get { return index; }
            set { index = value; }
        }

        public long SentinelID
        {
            get { return sentinelId; }
            set { sentinelId = value; }
        }
    }
}
