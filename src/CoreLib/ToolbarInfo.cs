/*
 * Carries one time marker as plain settable values with no checks: label text, left x, pixel
 * width, tick offset inside the label, whether it includes a date, and whether it is drawn.
 */
namespace CoreLib
{
    public class ToolbarInfo
    {
        #region Public Properties

        public string Label { get { return label; } set { label = value; } }
        public double X { get { return x; } set { x = value; } }
        /// <summary>
        /// X plus this value gives the tick's own x position, because X is set to the tick position
        /// minus this offset.
        /// </summary>
        public double MarkOffset { get { return markOffset; } set { markOffset = value; } }
        public double Width { get { return width; } set { width = value; } }
        public bool HasDate { get { return hasDate; } set { hasDate = value; } }
        public bool IsShowing { get { return isShowing; } set { isShowing = value; } }

        #endregion

        #region Private Fields

        private string label;
        private double x;
        private double markOffset;
        private double width;
        private bool hasDate;
        private bool isShowing;

        #endregion

        #region Constructor(s)

        public ToolbarInfo()
        {
        }

        #endregion
    }
}
