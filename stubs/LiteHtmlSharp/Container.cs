// Stand-in for LiteHtmlSharp (the litehtml HTML renderer), not served by any registry: a plain stand-in that lets the code run.
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;

namespace LiteHtmlSharp
{
	public delegate int CreateElementDelegate(string tag, string attributes, ElementInfo elementInfo);

	/// <summary>
	/// Where the renderer placed an element.
	/// </summary>
	public class ElementInfo
	{
		public int PosX;
		public int PosY;
		public int Width;
		public int Height;
	}

	/// <summary>
	/// The rendered document: the placement of each element the host took over, by the id the host gave it.
	/// </summary>
	public class Document
	{
		private readonly Dictionary<int, ElementInfo> elements = new Dictionary<int, ElementInfo>();

		internal void Clear()
		{
			elements.Clear();
		}

		internal void Add(int id, ElementInfo info)
		{
			elements[id] = info;
		}

		public ElementInfo GetElementInfo(int id)
		{
			ElementInfo info;
			return elements.TryGetValue(id, out info) ? info : null;
		}
	}

	/// <summary>
	/// Plain renderer: it does no styling; each element that the host asks to create gets its own row,
	/// one RowHeight high and the container's Width wide, in document order.
	/// </summary>
	public class Container
	{
		private static readonly Regex Tag = new Regex(@"<([A-Za-z][A-Za-z0-9-]*)([^>]*)>");
		private static readonly Regex Attribute = new Regex(@"([^\s=/]+)\s*=\s*(?:""([^""]*)""|'([^']*)'|([^\s""'>]+))");

		public const int RowHeight = 20;

		public int Width = 800;

		public Func<string, bool> ShouldCreateElementCallback;

		public CreateElementDelegate CreateElementCallback;

		public event Action<string> AnchorClicked;

		public Document Document { get; } = new Document();

		public void Render(string html)
		{
			Document.Clear();
			int row = 0;
			foreach (Match tag in Tag.Matches(html))
			{
				string name = tag.Groups[1].Value;
				if (ShouldCreateElementCallback == null || !ShouldCreateElementCallback(name) || CreateElementCallback == null)
				{
					continue;
				}
				StringBuilder attributes = new StringBuilder();
				foreach (Match attribute in Attribute.Matches(tag.Groups[2].Value))
				{
					if (attributes.Length > 0)
					{
						attributes.Append('\n');
					}
					attributes.Append(attribute.Groups[1].Value).Append('=').Append(attribute.Groups[2].Value + attribute.Groups[3].Value + attribute.Groups[4].Value);
				}
				ElementInfo info = new ElementInfo { PosX = 0, PosY = row * RowHeight, Width = Width, Height = RowHeight };
				int id = CreateElementCallback(name, attributes.ToString(), info);
				if (id != 0)
				{
					Document.Add(id, info);
					row++;
				}
			}
		}
	}
}
