/*
 * Settable record of one column's display state: its index, its width, the name of its column
 * definition, and whether it is hidden. Values start at 0, 0.0, null and false.
 */
using System;

using Seldevel.Settings;
using MetaUI;
using Seldevel.ViewModel;

namespace Seldevel.ViewModel
{
    public class ColumnDisplayState
    {
        public ColumnDisplayState()
        {
        }

        public int Index
        {
            get;
            set;
        }

        public double Width
        {
            get;
            set;
        }

        public string ColDefName
        {
            get;
            set;
        }

        public bool Hidden
        {
            get;
            set;
        }
    }
}
