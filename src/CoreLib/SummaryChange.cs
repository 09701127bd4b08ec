namespace CoreLib
{
    /// <summary>
    /// Records which summary item changed and what kind of change took place.
    /// </summary>
    public class SummaryChange
    {
        StubEditor                    _targetItem;
        Seldevel.Model.SummaryChangeType _change;

        public SummaryChange()
        {
        }
        /// <summary>
        /// The Display which was the source of the change
        /// </summary>
        public StubEditor TargetItem
        {
            get { return _targetItem; }
            set { _targetItem = value; }
        }

        /// <summary>
        /// The type of change which occured on the Summary
        /// </summary>
        public Seldevel.Model.SummaryChangeType Change
        {
            get { return _change; }
            set { _change = value; }
        }
    }
}
