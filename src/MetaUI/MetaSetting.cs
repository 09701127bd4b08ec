/*
 * A tree node that mirrors an object graph. Load walks an object by reflection into child nodes,
 * and Save writes the tree back into a target object, creating instances from ComplexType where
 * needed. Every value goes through SetValue, which converts it to the CLR type chosen by SetType,
 * refreshes ValueStr and raises change events up the parent chain and to the Tree. JSON keeps only
 * the five marked properties, so Init must run after deserializing to restore Parent, Tree, the
 * CLR type and the typed value parsed from ValueStr. GetSetting finds nodes by name, dotted path
 * or list index.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Reflection;
using System.Collections;
using System.Xml;
using Newtonsoft.Json;
using CoreLib;

namespace MetaUI
{
    // This is a dumb composite object that can be passed around, serialized, expanded, etc 
    [JsonObject(MemberSerialization.OptIn)]
    public partial class MetaSetting
    {
        [JsonProperty("Name", NullValueHandling = NullValueHandling.Ignore)]
        public string Name { get; set; }
        /// <summary>
        /// The string form that SetValue keeps in step with the typed value. It is what goes
        /// through JSON, and Init parses it back.
        /// </summary>
        [JsonProperty("Value", NullValueHandling = NullValueHandling.Ignore)]
        public string ValueStr { get; private set; }
        [JsonProperty("Type", NullValueHandling = NullValueHandling.Ignore)]
        public MetaSettingType ValueType { get; set; }
        [JsonProperty("ComplexType", NullValueHandling = NullValueHandling.Ignore)]
        public string ComplexType { get; set; }
        [JsonProperty("Children", NullValueHandling = NullValueHandling.Ignore)]
        public List<MetaSetting> Children { get; set; }

        /// <summary>
        /// Set by Init and by AddChild. FireSettingChanged reports to it last, after the node's own
        /// handlers and its ancestors' handlers.
        /// </summary>
        public MetaSettings Tree { get; set; }
        /// <summary>
        /// The typed value. Value, GetValue and SetValue all read or write it, so conversion and
        /// change events apply.
        /// </summary>
        private object _value { get; set; }
        // use GetValue etc to set the value property
        public object Value
        {
            get
            {
                return GetValue();
            }
            set
            {
                SetValue(value);
            }
        }

        /// <summary>
        /// Not serialized; Init and AddChild set it again for each child.
        /// </summary>
        public MetaSetting Parent { get; set; }

        /// <summary>
        /// For complex nodes this is the object Load read. For primitive nodes it is the parent's
        /// object, which is why SetValueAndPersist can write a property named after this node.
        /// </summary>
        public object BackingObject { get; set; }


        /// <summary>
        /// The CLR type that matches ValueType. While it is null, SetValue stores values without
        /// conversion.
        /// </summary>
        private System.Type ValueTypeType = null;

        /// <summary>
        /// this event is optional: one can simply refer to the tree's listener
        /// </summary>
        public event SettingChangedHandler OnChange;


        public MetaSetting this[string setting]
        {
            get
            {
                // Returns null when no node in this subtree matches.
                return GetSetting(setting);
            }
        }

        // find by recursing, but we should optimize this with an index
        // the setting name is the "path"
        public MetaSetting GetSetting(string name)
        {
            // A query matches on the bare name or on the full dotted Path.
            if(Name == name || Path == name)
            {
                return this;
            }
            if(Name != null && name.StartsWith(Name))
            {
                // this is a child of the parent?, special list handling
                if(Parent != null && Parent.ValueType == MetaSettingType.List)
                {
                    int start = name.LastIndexOf('[');
                    int end = name.IndexOf(']');
                    if(start >= 0 && end >= 0)
                    {
                        string indexAsStr = name.Substring(start + 1, end - start - 1);
                        int idx = 0;
                        if (int.TryParse(indexAsStr, out idx) && Parent.Children.IndexOf(this) == idx)
                        {
                            return this;
                        }
                    }
                }
            }
            if(Name != null)
            {
                // child?
                if(name.StartsWith(Name))
                {
                    // A list that is not itself a list item resolves "Name[idx]" directly. For
                    // example, "Items[0]" on a list named "Items" returns Children[0] when the
                    // list has at least one child.
                    if(this.ValueType == MetaSettingType.List && (Parent == null || Parent.ValueType != MetaSettingType.List))
                    {
                        int start = name.LastIndexOf('[');
                        int end = name.IndexOf(']');
                        if(start >= 0 && end >= 0)
                        {
                            string indexAsStr = name.Substring(start + 1, end - start - 1);
                            int idx = 0;
                            if (int.TryParse(indexAsStr, out idx) && Children.Count > idx)
                            {
                                return Children[idx];
                            }
                        }
                    }
                }
            }

            // If nothing matched, the search goes depth-first through the children, and the first
            // hit wins.
            if(Children != null)
            {
                foreach(var child in Children)
                {
                    var maybe = child.GetSetting(name);
                    if(maybe != null)
                        return maybe;
                }
            }
            return null;
        }

        /// <summary>
        /// Built once and cached in _path from the parent's Path plus "." plus Name, or from Name
        /// alone at the root. For example, root "Config" with child "Port" gives "Config.Port".
        /// Because it is cached, later changes to Name or Parent do not change it.
        /// </summary>
        public string Path
        {
            get
            {
                if(string.IsNullOrEmpty(_path))
                {
                    if(Parent != null)
                    {
                        _path = Parent.Path + _path;
                    }
                    if(string.IsNullOrEmpty(_path))
                    {
                        _path = Name;
                    }
                    else
                    {
                        _path = _path + "." + Name;
                    }
                }
                return _path;
            }
        }
        private string _path;

        /// <summary>
        /// Parent is set before Init so that Init, which spreads Tree and parses ValueStr, runs on
        /// a linked node.
        /// </summary>
        public void AddChild(MetaSetting setting)
        {
            if(Children == null)
            {
                Children = new List<MetaSetting>();
            }
            setting.Parent = this;
            Children.Add(setting);
            setting.Init(Tree);
        }

        /// <summary>
        /// Merges by Name. When overwrite is true, a same-named child is replaced. When it is
        /// false, only the new node's children are merged into the existing one, so the new node's
        /// own value is dropped. A name with no match is appended.
        /// </summary>
        public void AddWithChildren(MetaSetting newSetting, bool overwrite)
        {
            MetaSetting existing = null;
            if(Children != null)
            {
                foreach(var child in Children)
                {
                    if(child.Name == newSetting.Name)
                    {
                        existing = child;
                        break;
                    }
                }
            }
            if(existing != null)
            {
                if(overwrite)
                {
                    Children.Remove(existing);
                    AddChild(newSetting);
                }
                else
                {
                    if(newSetting.Children != null)
                    {
                        foreach(var child in newSetting.Children)
                        {
                            existing.AddWithChildren(child, overwrite);
                        }
                    }
                }
            }
            else
            {
                AddChild(newSetting);
            }
        }

        /// <summary>
        /// Types that live as a single value in one node; any other type is expanded into child
        /// nodes. Enums count as single values.
        /// </summary>
        private static bool IsPrimitive(Type type)
        {
            // hmm, really wish the primitive types in .NET could have a common subclass
            return type.GetTypeInfo().IsPrimitive || type == typeof(decimal) || type == typeof(string) || type == typeof(DateTime) || type == typeof(TimeSpan) || type.GetTypeInfo().IsEnum;
        }

        /// <summary>
        /// load a setting from an object. this really just starts the recursion
        /// </summary>
        /// <param name="obj"></param>
        public void Load(Type type, object value)
        {
            // The runtime type of a non-null value overrides the declared type. For null values,
            // the declared type still decides between a single value and child nodes.
            if(value != null)
            {
                type = value.GetType();
            }
            if (IsPrimitive(type))
            {
                // regression: had "this" instead of Parent, this caused logs to get rebuilt whacky order
                BackingObject = Parent.BackingObject;
                SetType(type);
                SetValue(value);
            }
            else
            {
                // A null complex value leaves the node without children or ComplexType, and Save
                // then sets the target property to null.
                if(value == null)
                    return;

                // if we make something, its backing object is the source object
                // maybe this is wrong
                BackingObject = value;

                // The assembly-qualified name lets Save recreate the object with Type.GetType and
                // Activator.CreateInstance.
                Children = new List<MetaSetting>();
                ComplexType = type.AssemblyQualifiedName;

                if (IsList(type, value))
                {
                    ValueType = MetaSettingType.List;
                    // Null items are skipped, so child positions can differ from positions in the
                    // source list.
                    foreach (var itemValue in (value as IEnumerable))
                    {
                        if (itemValue != null)
                        {
                            var setting = new MetaSetting();
                            setting.Name = itemValue.GetType().Name;
                            setting.Parent = this;
                            setting.Load(itemValue.GetType(), itemValue);
                            Children.Add(setting);
                        }
                    }
                }              
                else if(value is System.Collections.Generic.IDictionary<string, object>)
                {
                    foreach (KeyValuePair<string, object> child in (value as System.Collections.Generic.IDictionary<string, object>))
                    {
                        var childValue = child.Value;
                        var setting = new MetaSetting();
                        setting.Name = child.Key;
                        setting.Parent = this;
                        // A null entry still gets a child node, but with no type or value.
                        if (childValue != null)
                        {
                            setting.Load(childValue.GetType(), childValue);
                        }
                        Children.Add(setting);
                    }
                }
                else if(value as XmlElement != null)
                {
                    // SetValue runs before SetType, so this value is stored before the Int32
                    // conversion type is known.
                    this.SetValue((value as XmlElement).Value);
                    this.SetType(typeof(Int32));
                    this.BackingObject = value;
                }
                else
                {
                    // the option is either explicit or opt-out
                    MemberInclusion memberInclusion = type.GetTypeInfo().GetCustomAttribute<MetaSettingOptionAttribute>()?.MemberInclusion ?? MemberInclusion.OptOut;

                    PropertyInfo[] pis = type.GetProperties(BindingFlags.Public | BindingFlags.Instance);
                    for (int i = 0; i < pis.Length; i++)
                    {
                        PropertyInfo p = pis[i];
                        // Only writable public instance properties are read. Under OptIn a
                        // property must carry MetaSettingSerializeAttribute, and the Ignore check
                        // applies only under OptOut.
                        if (p.CanWrite)
                        {
                            if (memberInclusion == MemberInclusion.OptOut || p.GetCustomAttributes(typeof(MetaSettingSerializeAttribute), true).Count() > 0)
                            {
                                if(memberInclusion == MemberInclusion.OptOut && p.GetCustomAttributes(typeof(MetaSettingIgnoreAttribute), true).Count() > 0)
                                {
                                    // ignore
                                }
                                else
                                {
                                    var childValue = p.GetValue(value, null);
                                    var setting = new MetaSetting();
                                    setting.Name = p.Name;
                                    setting.Parent = this;
                                    // The declared property type is passed so that a null property
                                    // is still classified correctly.
                                    setting.Load(p.PropertyType, childValue);
                                    Children.Add(setting);
                                }
                            }
                        }

                    }
                }
            }
        }

        /// <summary>
        /// A list target is matched to Children by position. Any other target is matched property
        /// by property on Name, and each complex child recurses into the object it finds or
        /// creates. A null target is ignored.
        /// </summary>
        public void Save(object target)
        {
            if (target == null)
            {
                return;
            }
            Type targetType = target.GetType();
            if (IsList(targetType, target))
            {
                // The element type is taken from the indexer "Item".
                Type innerType = targetType.GetProperty("Item").PropertyType;
                var itemValue = target as IList;
                if(Children == null)
                {
                    itemValue.Clear();
                }
                else
                {
                    // Extra trailing items are trimmed first. After that, each index either
                    // overwrites an item or appends one.
                    while(itemValue.Count > Children.Count)
                    {
                        // remove
                        itemValue.RemoveAt(itemValue.Count - 1);
                    }


                    for(int i = 0; i < Children.Count; i++)
                    {
                        var child = Children[i];
                        // Primitive elements are copied straight from the child's typed value.
                        if(IsPrimitive(innerType))
                        {
                            // set
                            var itemChildValue = child.GetValue();
                            if(itemValue.Count <= i)
                            {
                                itemValue.Add(itemChildValue);
                            }
                            else
                            {
                                itemValue[i] = itemChildValue;
                            }
                        }
                        else if(child.BackingObject != null)
                        {
                            child.Save(child.BackingObject);
                            var itemChildValue = child.BackingObject;
                            if (itemValue.Count <= i)
                            {
                                itemValue.Add(itemChildValue);
                            }
                            else
                            {
                                itemValue[i] = itemChildValue;
                            }
                        }
                        else
                        {
                            // An item is reused only if its exact runtime type matches
                            // ComplexType. Otherwise a new instance is made with the parameterless
                            // constructor.
                            Type childType = Type.GetType(child.ComplexType);
                            System.Object complexType;
                            // make a new one because we have to (either list is shorter or its a new type
                            if(itemValue.Count <= i)
                            {
                                complexType = System.Activator.CreateInstance(childType);
                                itemValue.Add(complexType);
                            }
                            else
                            {
                                // if the types match, then its fine
                                if(itemValue[i].GetType() == childType)
                                {
                                    complexType = itemValue[i];
                                }
                                else
                                {
                                    // otherwise replace it
                                    complexType = System.Activator.CreateInstance(childType);
                                    itemValue[i] = complexType;
                                }
                            }
                            // set anyway
                            child.Save(complexType);
                        }

                    }
                }
            }
            else
            {
                // we only get the properties of targetType once and do the property look up just once here
                PropertyInfo[] targetProperties = targetType.GetProperties();
				foreach (var child in Children)
                {
					if (targetType == typeof(System.Collections.Generic.IDictionary<string, object>))
					{
                        IDictionary<string, object> test = target as IDictionary<string, object>;
                        if (child._value != null && IsPrimitive(child._value.GetType()))
                        {
                            test[child.Name] = child._value;
                        }
                        else
                        {
                            if(child.Children == null)
                            {
                                test[child.Name] = null;
                            }
                            else
                            {
                                object childValueInChild;
                                bool found = test.TryGetValue(child.Name, out childValueInChild);
                                if (childValueInChild == null)
                                {
                                    childValueInChild = Activator.CreateInstance(Type.GetType(child.ComplexType));
                                }
                                child.Save(childValueInChild);
                            }
                        }
					}
					// Children without a property of the same name are skipped.
					var targetProperty = targetProperties.FirstOrDefault(p => p.Name == child.Name);
                    if (targetProperty != (PropertyInfo)null)
                    {
                        if (IsPrimitive(targetProperty.PropertyType))
                        {
                            // set
                            targetProperty.SetValue(target, child.Value, null);
                        }
						else if (targetProperty.PropertyType.GetTypeInfo().IsSubclassOf(typeof(CoreLib.DictionaryAttribute)))
						{
							MethodInfo parseMethod = targetProperty.PropertyType.GetMethod(StubToken.NavigateCondition(764));

							// Throw exception if unsupported type is passed
							if (parseMethod == null)
							{
                                throw new Exception(StubToken.NavigateCondition(789) + targetProperty.PropertyType.Name);
							}

							// Invoke the parse method
							object parseResults = parseMethod.Invoke(targetProperty.PropertyType, new object[] { child.Value });
							targetProperty.SetValue(target, parseResults);

						}
						else if (child.Children == null)
                        {
                            targetProperty.SetValue(target, null);
                        }
                        else
                        {
                            // An existing property value is reused. Otherwise one is created from
                            // ComplexType and assigned before the recursion fills it in.
                            var childValue = targetProperty.GetValue(target);
                            if(childValue == null)
                            {
                                childValue = Activator.CreateInstance(Type.GetType(child.ComplexType));
                                targetProperty.SetValue(target, childValue);
                            }
                            child.Save(childValue);
                        }
                    }
                }

            }


        }

        /// <summary>
        /// Maps a CLR type to ValueType, and an enum maps to Int32. An unlisted type leaves
        /// ValueType unchanged, but ValueTypeType is refreshed either way.
        /// </summary>
        public void SetType(Type type)
        {
            if (type == typeof(string))
            {
                this.ValueType = MetaSettingType.String;
            }
            else if (type == typeof(short))
            {
                this.ValueType = MetaSettingType.Int16;
            }
            else if (type == typeof(Int32))
            {
                this.ValueType = MetaSettingType.Int32;
            }
            else if (type == typeof(long))
            {
                this.ValueType = MetaSettingType.Int64;
            }
            else if (type == typeof(ushort))
            {
                this.ValueType = MetaSettingType.UInt16;
            }
            else if (type == typeof(UInt32))
            {
                this.ValueType = MetaSettingType.UInt32;
            }
            else if (type == typeof(ulong))
            {
                this.ValueType = MetaSettingType.UInt64;
            }
            else if (type.GetTypeInfo().IsEnum)
            {
                this.ValueType = MetaSettingType.Int32;
            }
            else if (type == typeof(float))
            {
                this.ValueType = MetaSettingType.Float;
            }
            else if (type == typeof(bool))
            {
                this.ValueType = MetaSettingType.Bool;
            }
            else if (type == typeof(double))
            {
                this.ValueType = MetaSettingType.Double;
            }
            else if (type == typeof(decimal))
            {
                this.ValueType = MetaSettingType.Decimal;
            }
            else if (type == typeof(TimeSpan))
            {
                this.ValueType = MetaSettingType.Timespan;
            }
            else if (type == typeof(DateTime))
            {
                this.ValueType = MetaSettingType.DateTime;
            }

            SetValueTypeType();
        }


        public void SetValue(object value)
        {
            if (ValueTypeType != null && value != null)
            {
                // Converts with Convert.ChangeType, so with ValueType Int32 the string "42"
                // becomes the int 42. A failed conversion throws before _value, ValueStr or any
                // event changes.
                this._value = Convert.ChangeType(value, ValueTypeType);
            }
            else
            {
                this._value = value;
            }
            // Null is stored as an empty ValueStr.
            this.ValueStr = this._value == null ? string.Empty : this._value.ToString();
            FireSettingChanged();
        }

        /// <summary>
        /// Each ancestor's handler is given the ancestor itself, not the node that changed. The
        /// Tree is given the changed node.
        /// </summary>
        public void FireSettingChanged()
        {
            OnChange?.Invoke(this);

            MetaSetting obj = Parent;
            while(obj != null)
            {
                var ch = obj.OnChange;
                if(ch != null)
                {
                    ch(obj);
                }
                obj = obj.Parent;
            }
            if(Tree != null)
            {
                Tree.FireSettingChanged(this);
            }
        }

        /// <summary>
        /// The raw value, not the converted one, is written to the BackingObject property named
        /// Name. If there is no such property, nothing is written.
        /// </summary>
        public void SetValueAndPersist(object value)
        {
            SetValue(value);
            if (BackingObject != null)
            {
                var prop = BackingObject.GetType().GetProperty(Name);
                if (prop != (PropertyInfo)null)
                {
                    prop.SetValue(BackingObject, value, null);
                }
            }
        }

        /// <summary>
        /// Get the value of a MetaSetting.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <returns></returns>
        public T GetValue<T>()
        {
            // The cast unboxes exactly, so a stored int read as long throws InvalidCastException.
            if (_value == null)
            {
                return default(T);
            }
            else
            {
                return (T)this.GetValue(typeof(T));
            }
        }

        public object GetValue()
        {
            return _value;
        }

        /// <summary>
        /// The type is used only to build a default when no value is set. Value types get their
        /// zero value, such as 0 or false, and reference types get null.
        /// </summary>
        public object GetValue(Type type)
        {
            if (this.Value != null)
            {
                return this._value;
            }
            else
            {
                return GetDefault(type);
            }
        }
        private static object GetDefault(Type type)
        {
            if (type.GetTypeInfo().IsValueType)
            {
                return Activator.CreateInstance(type);
            }
            else
            {
                return null;
            }
        }


        /// <summary>
        /// A parse that fails yields the type's default, such as 0, false, TimeSpan.Zero or
        /// DateTime.MinValue. String returns its input. A failed Milliseconds parse, None or an
        /// unlisted type gives null. Parsing uses the current culture.
        /// </summary>
        public object StringToValueType(string value, DisplayFormat format = DisplayFormat.NotSpecified)
        {

            object v = null;
            switch (this.ValueType)
            {
                case MetaSettingType.String:
                    {
                        v = value as string;
                        break;
                    }
                case MetaSettingType.Timespan:
                    {
                        // For example, "1500" becomes 00:00:01.5.
                        if (format == DisplayFormat.Milliseconds)
                        {
                            long _v = 0;
                            if(long.TryParse(value, out _v))
                                v = TimeSpan.FromMilliseconds(_v);
                        }
                        else if(format == DisplayFormat.DisplayTime)
                        {
                            v = Seldevel.Utils.TimeSpanParser.TimeSpanFromString(value);
                        }
                        else
                        {
                            TimeSpan _v;
                            TimeSpan.TryParse(value, out _v);
                            v = _v;
                        }
                        break;
                    }
                case MetaSettingType.DateTime:
                    {
                        DateTime _v;
                        DateTime.TryParse(value, out _v);
                        v = _v;
                        break;
                    }
                case MetaSettingType.Double:
                    {
                        double _v;
                        Double.TryParse(value, out _v);
                        v = _v;
                        break;
                    }
                case MetaSettingType.Decimal:
                    {
                        decimal _v;
                        Decimal.TryParse(value, out _v);
                        v = _v;
                        break;
                    }
                case MetaSettingType.Float:
                    {
                        float _v;
                        Single.TryParse(value, out _v);
                        v = _v;
                        break;
                    }
                case MetaSettingType.Int16:
                    {
                        short _v;
                        Int16.TryParse(value, out _v);
                        v = _v;
                        break;
                    }
                case MetaSettingType.Int32:
                    {
                        int _v;
                        Int32.TryParse(value, out _v);
                        v = _v;
                        break;
                    }
                case MetaSettingType.Int64:
                    {
                        long _v;
                        Int64.TryParse(value, out _v);
                        v = _v;
                        break;
                    }
                case MetaSettingType.UInt16:
                    {
                        ushort _v;
                        UInt16.TryParse(value, out _v);
                        v = _v;
                        break;
                    }
                case MetaSettingType.UInt32:
                    {
                        uint _v;
                        UInt32.TryParse(value, out _v);
                        v = _v;
                        break;
                    }
                case MetaSettingType.UInt64:
                    {
                        ulong _v;
                        UInt64.TryParse(value, out _v);
                        v = _v;
                        break;
                    }
                case MetaSettingType.Bool:
                    {
                        bool _v;
                        Boolean.TryParse(value, out _v);
                        v = _v;
                        break;
                    }
            }
            return v;
        }


        /// <summary>
        /// Always uses NotSpecified, so TimeSpan text goes through TimeSpan.TryParse, as in
        /// "00:01:30".
        /// </summary>
        public void SetValueFromString(string value)
        {
            SetValue(this.StringToValueType(value, DisplayFormat.NotSpecified));
        }


        /// <summary>
        /// None clears the conversion type. Any unlisted value leaves it unchanged.
        /// </summary>
        private void SetValueTypeType()
        {
            switch (this.ValueType)
            {
                case MetaSettingType.None:
                    {
                        ValueTypeType = null;
                        break;
                    }
                case MetaSettingType.String:
                    {
                        ValueTypeType = typeof(string);
                        break;
                    }
                case MetaSettingType.Timespan:
                    {
                        ValueTypeType = typeof(TimeSpan);
                        break;
                    }
                case MetaSettingType.DateTime:
                    {
                        ValueTypeType = typeof(DateTime);
                        break;
                    }
                case MetaSettingType.Double:
                    {
                        ValueTypeType = typeof(double);
                        break;
                    }
                case MetaSettingType.Decimal:
                    {
                        ValueTypeType = typeof(decimal);
                        break;
                    }
                case MetaSettingType.Float:
                    {
                        ValueTypeType = typeof(float);
                        break;
                    }
                case MetaSettingType.Int16:
                    {
                        ValueTypeType = typeof(Int16);
                        break;
                    }
                case MetaSettingType.Int32:
                    {
                        ValueTypeType = typeof(Int32);
                        break;
                    }
                case MetaSettingType.Int64:
                    {
                        ValueTypeType = typeof(Int64);
                        break;
                    }
                case MetaSettingType.UInt16:
                    {
                        ValueTypeType = typeof(UInt16);
                        break;
                    }
                case MetaSettingType.UInt32:
                    {
                        ValueTypeType = typeof(UInt32);
                        break;
                    }
                case MetaSettingType.UInt64:
                    {
                        ValueTypeType = typeof(UInt64);
                        break;
                    }
                case MetaSettingType.Bool:
                    {
                        ValueTypeType = typeof(bool);
                        break;
                    }
            }
        }

        /// <summary>
        /// Restores the state JSON leaves out. ValueStr is parsed only when no typed value is set
        /// yet. For example, Name "Port", Value "8080" and Type Int32 give an int 8080. The method
        /// recurses through the children, linking each one back to this node.
        /// </summary>
        public void Init(MetaSettings tree)
        {
            this.Tree = tree;
            if (this.ValueType != MetaSettingType.None)
            {
                SetValueTypeType();
                if (this.Value == null)
                {
                    if (this.ValueStr != null)
                    {
                        this.SetValueFromString(this.ValueStr);
                    }
                }
            }
            if (Children != null)
            {
                foreach (var child in Children)
                {
                    child.Parent = this;
                    child.Init(tree);
                }
            }
        }

    }
}
