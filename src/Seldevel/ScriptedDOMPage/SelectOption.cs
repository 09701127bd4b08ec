using AngleSharp.Html.Dom;

namespace Seldevel.ScriptedDOMPage
{
	/// <summary>
	/// A snapshot of one option of a select control.
	/// </summary>
	public class SelectOption
	{
		public string Value { get; private set; }
		public string Text { get; private set; }

		public static SelectOption FromElement(IHtmlOptionElement element)
		{
			return new SelectOption { Value = element.Value, Text = element.Text };
		}

		public bool AreSame(SelectOption other)
		{
			return Value == other.Value && Text == other.Text;
		}
	}
}
