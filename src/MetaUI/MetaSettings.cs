using System;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Threading;
using System.Xml.Serialization;

namespace MetaUI
{
    /// <summary>
    /// Tree of settings rooted at Root, built by reflecting over an object's properties.
    /// </summary>
    public class MetaSettings
    {
        private SettingChangedHandler settingChanged;
        /// <summary>
        /// Maps a path prefix to its replacement; the first matching prefix (case-insensitive)
        /// wins.
        /// </summary>
        public Dictionary<string, string> Aliases = new Dictionary<string, string>();
        public MetaSettings()
        {
            Root = new MetaSetting();
        }

        public MetaSettings(object source)
        {
            Root = new MetaSetting();
            Load(source);
        }

        public MetaSetting Root { get; set; }


        public event SettingChangedHandler SettingChangedEvent
        {
            // Lock-free add: retries until no other thread replaced the delegate between read and
            // swap.
            add
            {
                SettingChangedHandler settingChangedHandler = settingChanged;
                SettingChangedHandler settingChangedHandler2;
                do
                {
                    settingChangedHandler2 = settingChangedHandler;
                    SettingChangedHandler value2 = (SettingChangedHandler)Delegate.Combine(settingChangedHandler2, value);
                    settingChangedHandler = Interlocked.CompareExchange(ref settingChanged, value2, settingChangedHandler2);
                }
                while (settingChangedHandler != settingChangedHandler2);
            }
            remove
            {
                SettingChangedHandler settingChangedHandler = settingChanged;
                SettingChangedHandler settingChangedHandler2;
                do
                {
                    settingChangedHandler2 = settingChangedHandler;
                    SettingChangedHandler value2 = (SettingChangedHandler)Delegate.Remove(settingChangedHandler2, value);
                    settingChangedHandler = Interlocked.CompareExchange(ref settingChanged, value2, settingChangedHandler2);
                }
                while (settingChangedHandler != settingChangedHandler2);
            }
        }

        /// <summary>
        /// Alias for SettingChangedEvent; both share one handler list.
        /// </summary>
        public event SettingChangedHandler OnChange
        {
            add
            {
                SettingChangedEvent += value;
            }
            remove
            {
                SettingChangedEvent -= value;
            }
        }

        public void Load(object source)
        {
            if (source != null)
            {
                // Clears existing children so a reload does not append to the old tree.
                Root.Children = null;
                Root.Name = source.GetType().Name;
                Root.Load(source.GetType(), source);
            }
        }

        public void Rename(string name, string newName)
        {
        }

        public void FireSettingChanged(MetaSetting setting)
        {
            // Reads the field twice, so a handler removed concurrently can leave a null call.
            if (settingChanged != null)
            {
                settingChanged(setting);
            }
        }

        public void Init()
        {
            Root.Init(this);
        }

        /// <summary>
        /// Does nothing when the tree was never loaded.
        /// </summary>
        public void Save(object target)
        {
            if (Root.Children != null)
            {
                Root.Save(target);
            }
        }

        public MetaSetting this[string path]
        {
            get
            {
                return GetSetting(path);
            }
        }

        public void DeleteAtIndex(string path, int index)
        {
            // Throws if the path is not found or the setting has no children.
            GetSetting(path).Children.RemoveAt(index);
        }

        public MetaSetting GetSetting(string path, MetaSetting relativeTo = null)
        {
            MetaSetting result = null;
            // Aliases apply only to absolute paths, not to lookups relative to a node.
            if (relativeTo == null)
            {
                foreach (KeyValuePair<string, string> item in Aliases)
                {
                    if (path.StartsWith(item.Key, StringComparison.InvariantCultureIgnoreCase))
                    {
                        // Replace removes every occurrence of the prefix text, and
                        // case-sensitively, not just the leading one; e.g. alias "a"->"x.y" turns
                        // "a.b" into "x.y.b".
                        path = item.Value + path.Replace(item.Key, "");
                        break;
                    }
                }
            }
            // Returns null if any segment is missing; an empty path looks up a segment named "".
            string[] array = path.Split('.');
            MetaSetting metaSetting = (relativeTo == null) ? Root : relativeTo;
            for (int i = 0; i < array.Length; i++)
            {
                string name = array[i];
                metaSetting = metaSetting.GetSetting(name);
                if (metaSetting == null)
                {
                    break;
                }

                if (i == array.Length - 1)
                {
                    result = metaSetting;

                }

            }
            return result;
        }

        public void Merge(MetaSettings other)
        {
            if (other.Root == null || other.Root.Children == null)
            {
                return;
            }

            if (Root.Children == null)
            {
                Root.Children = new List<MetaSetting>();
            }

            // Adds the same child objects, not copies, so both trees then share them.
            foreach (MetaSetting child in other.Root.Children)
            {
                Root.Children.Add(child);
            }
        }

        public string Serialize(bool formatted)
        {
            return JsonConvert.SerializeObject(this, formatted ? Formatting.Indented : Formatting.None);
        }

        /// <summary>
        /// includeDefaults has no effect here.
        /// </summary>
        public static string Serialize(object source, bool includeDefaults = true, bool formatted = false)
        {
            MetaSettings metaSettings = new MetaSettings(source);
            return metaSettings.Serialize(formatted);
        }

        public static MetaSettings Deserialize(string json)
        {
            MetaSettings metaSettings = JsonConvert.DeserializeObject<MetaSettings>(json);
            // Init links the deserialized nodes back to this instance, which JSON does not
            // restore.
            metaSettings.Init();
            return metaSettings;
        }

    }

}
