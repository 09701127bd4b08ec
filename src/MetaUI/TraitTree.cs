using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using System.Xml.Serialization;

namespace MetaUI
{
    /// <summary>
    /// Serializable tree of traits plus the references and scripts it needs.
    /// </summary>
    public class TraitTree
    {

        [XmlIgnore]
        public MetaSettings Settings;

        [XmlElement("References")]
        public  List<string> References = new List<string>();

        public List<string> Javascripts = new List<string>();

        public Trait Root { get; set; }

        [XmlIgnore]
        public String Name { get; set; }

        public override string ToString()
        {
            return Name;
        }

        /// <summary>
        /// A null newParent means Root; includeNewRoot is not used, and other's root itself is
        /// never added.
        /// </summary>
        public void MergeTraits(TraitTree other, Trait newParent, bool includeNewRoot)
        {
            if (newParent==null)
            {
                newParent = Root;
            }
                
            // Throws if other.Root is null.
            foreach (var child in other.Root.Children)
            {
                newParent.AddChild(child);
            }            
        }

        public string Serialize()
        {
            return JsonConvert.SerializeObject(this);
        }

    }
}
