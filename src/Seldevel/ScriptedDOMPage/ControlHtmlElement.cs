using System;
using System.Threading;
using AngleSharp.Dom;
using AngleSharp.Html.Dom;
using CoreLib;

namespace Seldevel.ScriptedDOMPage
{
	/// <summary>
	/// A control bound to one element of the page: it marks the element with its own ident (the
	/// attribute StreamDictionary looks controls up by), watches
	/// the element's changes and reports them through ProcessMutation, and is placed where the
	/// renderer laid the element out.
	/// </summary>
	public abstract class ControlHtmlElement
	{
		private static int lastIdent;

		private readonly MenuItemManager invokeOnUIThread;
		private readonly MutationObserver observer;

		public event Action<ControlHtmlElement> Clicked;
		public event Action<ControlHtmlElement> Changed;
		public event Action<ControlHtmlElement, IHtmlElement, string> AttributeChanged;

		protected ControlHtmlElement(IHtmlElement htmlElement, MenuItemManager invokeOnUIThread)
		{
			HtmlElement = htmlElement;
			this.invokeOnUIThread = invokeOnUIThread;
			htmlElement.SetAttribute(StreamDictionary.captionInstance, Interlocked.Increment(ref lastIdent).ToString());
			htmlElement.AddEventListener("click", (sender, ev) => Clicked?.Invoke(this));
			observer = new MutationObserver((records, o) =>
			{
				foreach (IMutationRecord record in records)
				{
					ProcessMutation(record);
				}
			});
			observer.Connect(htmlElement, childList: true, subtree: true, attributes: true, characterData: true);
		}

		public IHtmlElement HtmlElement { get; private set; }

		public abstract string Type { get; }

		public int LiteHtmlTagIdent
		{
			get { return int.Parse(HtmlElement.GetAttribute(StreamDictionary.captionInstance)); }
		}

		public LiteHtmlSharp.Container LiteHtmlContainer { get; set; }

		public string ID
		{
			get { return HtmlElement.Id; }
		}

		public string OnChangeExpression
		{
			get { return HtmlElement.GetAttribute("onchange"); }
		}

		public string OnClickExpression
		{
			get { return HtmlElement.GetAttribute("onclick"); }
		}

		public ControlElementPosition Position { get; private set; }

		public ControlElementSize Size { get; private set; }

		public void SetRect(double x, double y, double width, double height)
		{
			Position = new ControlElementPosition(x, y);
			Size = new ControlElementSize(width, height);
		}

		public void DoAttributeChanged(ControlHtmlElement control, IHtmlElement element, string attributeName)
		{
			AttributeChanged?.Invoke(control, element, attributeName);
		}

		public void TriggerRemovedFromDom()
		{
			observer.Disconnect();
		}

		protected virtual void ProcessMutation(IMutationRecord record)
		{
		}

		/// <summary>
		/// Raised through the UI dispatcher when there is one.
		/// </summary>
		protected void RaiseChanged()
		{
			if (invokeOnUIThread == null)
			{
				Changed?.Invoke(this);
			}
			else
			{
				invokeOnUIThread(() => Changed?.Invoke(this));
			}
		}
	}

	public static class HtmlElementCasts
	{
		public static IHtmlSelectElement AsHtmlSelectElement(this IHtmlElement element)
		{
			return element as IHtmlSelectElement;
		}

		public static IHtmlInputElement AsHtmlInputElement(this IHtmlElement element)
		{
			return element as IHtmlInputElement;
		}

		public static IHtmlButtonElement AsHtmlButtonElement(this IHtmlElement element)
		{
			return element as IHtmlButtonElement;
		}
	}
}
