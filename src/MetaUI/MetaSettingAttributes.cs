/*
 * Attributes that MetaSetting.Load reads to choose properties: opt-in or opt-out inclusion, an
 * opt-in marker and an opt-out exclusion.
 */
using System;

namespace MetaUI
{
    public class MetaSettingOptionAttribute : Attribute
    {
        public MetaSettingOptionAttribute(MemberInclusion inclusion)
        {
            this.MemberInclusion = inclusion;
        }
        public MemberInclusion MemberInclusion { get; private set; }
    }

    public class MetaSettingSerializeAttribute : Attribute
    {
    }

    public class MetaSettingIgnoreAttribute : Attribute
    {
    }
}
