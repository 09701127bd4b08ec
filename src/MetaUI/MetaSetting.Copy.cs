using System.Collections.Generic;

namespace MetaUI
{
    public partial class MetaSetting
    {
        /// <summary>
        /// Copies this setting and its whole subtree into target and returns target. The copy has
        /// no parent or tree until it is added somewhere. Without keepBackingObjects the copy is
        /// tied to no object, so saving it creates new objects from ComplexType instead of
        /// writing into the originals.
        /// </summary>
        public MetaSetting Copy(MetaSetting target, bool keepBackingObjects)
        {
            target.Name = Name;
            target.ValueType = ValueType;
            target.ComplexType = ComplexType;
            target.ValueTypeType = ValueTypeType;
            target._value = _value;
            target.ValueStr = ValueStr;
            target.BackingObject = keepBackingObjects ? BackingObject : null;
            if (Children != null)
            {
                target.Children = new List<MetaSetting>();
                foreach (var child in Children)
                {
                    var childCopy = child.Copy(new MetaSetting(), keepBackingObjects);
                    childCopy.Parent = target;
                    target.Children.Add(childCopy);
                }
            }
            return target;
        }
    }
}
