using System.Collections.Generic;

namespace MetaUI
{
    /// <summary>
    /// One node of a settings screen layout: what is shown (DisplayName, Type of editor) for the
    /// setting at SettingPath, and its child nodes.
    /// </summary>
    public class Trait
    {
        public string Name { get; set; }

        public string DisplayName { get; set; }

        public string Type { get; set; }

        public string SettingPath { get; set; }

        public List<Trait> Children { get; set; }

        /// <summary>
        /// The descendant at a dotted path of names below this node, or null.
        /// </summary>
        public Trait this[string path]
        {
            get
            {
                Trait current = this;
                foreach (var name in path.Split('.'))
                {
                    current = current.Children?.Find(c => c.Name == name);
                    if (current == null)
                    {
                        return null;
                    }
                }
                return current;
            }
        }

        public void AddChild(Trait child)
        {
            if (Children == null)
            {
                Children = new List<Trait>();
            }
            Children.Add(child);
        }
    }
}
