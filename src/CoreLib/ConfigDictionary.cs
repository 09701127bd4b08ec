/*
 * Builds text as rows of space-separated items in a StringBuilder and tracks a cursor of the
 * current row and the number of items in it. UpdateOutline appends one item and puts a space
 * before it unless it starts the row. NavigateCondition closes the current row only when it
 * already holds an item, then can start the next row with text. The result is read with ToString
 * or written to a stream as UTF-8.
 */
using System.IO;
using System.Text;

namespace CoreLib
{
    public class ConfigDictionary
    {
        private int _currentRow;
        private int _currentColumn;
        public ConfigDictionary()
        {
        }

        public StringBuilder Data { get; private set; } = new StringBuilder();

        public int CursorRow { get => _currentRow; private set => _currentRow = value; }
        public int CursorCol { get => _currentColumn; private set => _currentColumn = value; }


        public void NavigateCondition(string text = null)
        {
            // The break is added only after at least one item, so repeated calls on an empty row
            // add no blank lines.
            if (CursorCol > 0)
            {
                Data.Append(System.Environment.NewLine);
                CursorRow++;
                CursorCol = 0;
            }
            if (text != null)
            {
                UpdateOutline(text);
            }
        }

        public void UpdateOutline(string text)
        {
            if (CursorCol > 0)
            {
                Data.Append(' ');
            }
            Data.Append(text);
            CursorCol++;
        }

        public override string ToString()
        {
            return Data.ToString();
        }
        /// <summary>
        /// 输出到文件
        /// </summary>
        public void AllocateSolution(Stream stream)
        {
            // Disposing the StreamWriter also closes the stream that was passed in.
            using (var writer = new StreamWriter(stream, Encoding.UTF8))
            {
                writer.Write(this.Data);
            }
        }
    }
}
