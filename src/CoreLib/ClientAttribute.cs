/*
 * Collects the pieces of one template run: literal text fragments, generated script lines that
 * refer to those fragments by index, and the rendered output. A parser feeds it through
 * CleanComponent for text and CloseDialog for code. RegisterTextFile records how each generated
 * script line maps back to a source line and column. When the script later calls UpdateOutline or
 * AllocateSolution, the text is appended to the output and NavigateCondition is raised with it.
 * RegisterPackage gives the current script line count, so a map entry taken before an append
 * points at the line about to be written.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace CoreLib
{
	public class ClientAttribute
	{
		/// <summary>
		/// Increases by one with each map entry, so entries at the same position keep their
		/// insertion order when sorted.
		/// </summary>
		private int sequence;
		private StringBuilder output = new StringBuilder();
		private StringBuilder script = new StringBuilder();
		/// <summary>
		/// Literal text chunks; a chunk's index in this list is the number written into its
		/// generated script line.
		/// </summary>
		private List<string> fragments = new List<string>();
		/// <summary>
		/// Source map entries, one per RegisterTextFile call, in insertion order until sorted with
		/// DockingPaneLoader.
		/// </summary>
		public List<QueueAttribute> sz = new List<QueueAttribute>();
		public bool ta = true;

		public event EventHandler<PathType> NavigateCondition;

		public ClientAttribute()
		{
		}

		public void UpdateOutline(int index)
		{
			// index is the one embedded in the script by CleanComponent; an index outside
			// fragments throws.
			output.Append(fragments[index]);
			// Copying the delegate first means the null check and the call use the same subscriber
			// list.
			EventHandler<PathType> handler = NavigateCondition;
			if (handler != null)
			{
				handler(this, new PathType() { captionInstance = fragments[index] });
			}
		}

		public void AllocateSolution(string text)
		{
			output.Append(text);
			EventHandler<PathType> handler = NavigateCondition;
			if (handler != null)
			{
				handler(this, new PathType() { captionInstance = text });
			}
		}

		public int RegisterPackage()
		{
			string text = script.ToString();
			// Counts complete lines, then adds one if the script ends with an unterminated line:
			// "a\nb" gives 1 + 1 = 2, "a\n" gives 1 + 0 = 1, and an empty script gives 0.
			int lines = text.Count(c => c == '\n');
			int open = (script.Length > 0 && script[script.Length - 1] != '\n') ? 1 : 0;
			return lines + open;
		}

		public string ExtractTemplate(int line)
		{
			string[] lines = script.ToString().Replace(StubToken.NavigateCondition(165), StubToken.NavigateCondition(170)).Split(Environment.NewLine.ToCharArray());
			if (line < lines.Length && line > 0)
			{
				return lines[line - 1];
			}
			return "";
		}

		public string CloneFile()
		{
			return output.ToString();
		}

		public string PrintAddin()
		{
			return script.ToString();
		}

		public void RegisterTextFile(int line, int column, string sourceName, int sourceLine, int sourceColumn, TreeNodeSite kind)
		{
			QueueAttribute entry = new QueueAttribute();
			entry.captionInstance = line;
			entry.uriPosition = column;
			entry.variableHeader = sourceLine;
			entry.childUserData = sourceColumn;
			entry.sl = kind;
			entry.sm = sourceName;
			// The sequence number lets DockingPaneLoader keep entries with equal line and column
			// in the order they were recorded.
			entry.firstName = sequence++;
			sz.Add(entry);
		}

		public void CleanComponent(string text)
		{
			// Whitespace-only text produces neither a fragment nor a script line.
			if (!string.IsNullOrWhiteSpace(text))
			{
				fragments.Add(text);
				int index = fragments.Count - 1;
				// AppendLine gives every fragment exactly one script line, which keeps
				// RegisterPackage's line count in step with the map.
				script.AppendLine(string.Concat(StubToken.NavigateCondition(6196), (object)index, StubToken.NavigateCondition(3678)));
			}
		}

		public void CloseDialog(string code)
		{
			if (!string.IsNullOrEmpty(code))
			{
				// A leading '=' marks an expression: the remainder is trimmed and wrapped between
				// two fixed strings, while other code is copied unchanged; a newline follows in
				// both cases.
				if (code[0] == '=')
				{
					code = code.Substring(1).Trim();
					code = string.Concat(StubToken.NavigateCondition(6219), code, StubToken.NavigateCondition(6232));
				}
				script.Append(code);
				script.Append(Environment.NewLine);
			}
		}

		public class DockingPaneLoader : IComparer<QueueAttribute>
		{
			public DockingPaneLoader()
			{
			}

			public int Compare(QueueAttribute x, QueueAttribute y)
			{
				if (x.captionInstance == y.captionInstance)
				{
					if (x.uriPosition == y.uriPosition && y.firstName >= 0 && x.firstName >= 0)
					{
						return x.firstName.CompareTo(y.firstName);
					}
					return x.uriPosition.CompareTo(y.uriPosition);
				}
				return x.captionInstance.CompareTo(y.captionInstance);
			}
		}
	}
}
