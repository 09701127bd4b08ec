/*
 * Empty marker attribute, applied to properties such as Collector and AlertAction.
 */
using System;

namespace CoreLib
{
    public class DiskCollection : Attribute
    {
    }
}
