/*
 * Wraps AngleSharp form elements (select, checkbox, radio, button and range inputs) so callers can
 * read and set their state as typed properties and be told of changes through events. Each
 * property reads or writes an HTML attribute or text content on the wrapped element. Each setter
 * first compares with the current value, so setting the same value leaves the DOM untouched. Each
 * ProcessMutation override turns DOM mutation records into the same change events. The select
 * wrapper also keeps a snapshot of its options and selected index, so it can tell a real change
 * from a repeated notification.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AngleSharp.Html.Dom;
using CoreLib;

namespace Seldevel.ScriptedDOMPage
{
	public class SelectControlHtmlElement : ControlHtmlElement
	{
		/// <summary>
		/// Starts at int.MaxValue, which SelectedOptionIndex never returns (it yields -1 or a valid
		/// index), so the first CheckOptionsChanged call always raises SelectedIndexChanged.
		/// </summary>
		private int _lastSelectedIndexChange = int.MaxValue;
		/// <summary>
		/// Starts empty, so the first check against a select that has options counts as an options
		/// change.
		/// </summary>
		private List<SelectOption> _lastOptions = new List<SelectOption>();

		public SelectControlHtmlElement(IHtmlElement htmlElement, MenuItemManager invokeOnUIThread) : base(htmlElement, invokeOnUIThread)
		{
			// Throws ArgumentException when the conversion yields null, so the typed HtmlElement
			// property below is expected to succeed for any constructed instance.
			if (htmlElement.AsHtmlSelectElement() == null)
			{
				throw new ArgumentException("Html element is not select element!");
			}
		}

		public new IHtmlSelectElement HtmlElement => base.HtmlElement.AsHtmlSelectElement();

		public event Action<SelectControlHtmlElement> OptionsChanged;
		public event Action<SelectControlHtmlElement> SelectedIndexChanged;
		public event Action<SelectControlHtmlElement, string> TextChanged;

		/// <summary>
		/// Builds a new list on every call, which lets CheckOptionsChanged keep the result as a
		/// snapshot.
		/// </summary>
		public List<SelectOption> GetOptions()
		{
			var returnValue = new List<SelectOption>();
			foreach (var item in HtmlElement.Options)
			{
				returnValue.Add(SelectOption.FromElement(item));
			}

			return returnValue;
		}

		public int OptionCount
		{
			get { return HtmlElement.Options.Length; }
		}

		public bool IsEditable
		{
			// Only the presence of the attribute matters; its value is ignored.
			get { return HtmlElement.HasAttribute("editable"); }
			set
			{
				if (IsEditable != value)
				{
					if (value)
					{
						HtmlElement.SetAttribute("editable", "editable");
					}
					else
					{
						HtmlElement.RemoveAttribute("editable");
					}
				}
			}
		}

		public void SubscribeSelectedIndexChange(Action<ControlHtmlElement> callback)
		{
			// The wrapping lambda is not kept, so this subscription cannot be removed later.
			SelectedIndexChanged += (c) => callback(c);
		}

		/// <summary>
		/// Compares option counts first, then each pair with AreSame. For example, old [A, B] and
		/// new [A, C] differ at index 1. The selected index is checked separately, and RaiseChanged
		/// fires at most once even when both the options and the index changed.
		/// </summary>
		private void CheckOptionsChanged()
		{
			var currentOptions = GetOptions();
			bool changed = false;

			if (currentOptions.Count != _lastOptions.Count)
			{
				changed = true;
			}
			else
			{
				for (int i = 0; i < currentOptions.Count; i++)
				{
					if (!currentOptions[i].AreSame(_lastOptions[i]))
					{
						changed = true;
					}
				}
			}

			if (changed)
			{
				// The snapshot is replaced only on a detected change, so later checks compare
				// against the last reported state.
				_lastOptions = currentOptions;
				OptionsChanged?.Invoke(this);
			}

			var currentSelectedIndex = SelectedOptionIndex;
			if (_lastSelectedIndexChange != currentSelectedIndex)
			{
				_lastSelectedIndexChange = currentSelectedIndex;
				SelectedIndexChanged?.Invoke(this);
				changed = true;
			}

			if (changed)
			{
				RaiseChanged();
			}
		}

		public string SelectionOptionValue
		{
			get
			{
				// Reads the selected attribute, not the live selection, and returns null when no
				// option carries it.
				var selectedOption = HtmlElement.Options.FirstOrDefault((o) => o.HasAttribute("selected"));
				return selectedOption?.Value;
			}
		}

		/// <summary>
		/// The select's text is kept in its value attribute; when the element is missing the getter
		/// returns an empty string.
		/// </summary>
		public string Text
		{
			get
			{
				if (HtmlElement != null)
				{
					return HtmlElement.GetAttribute("value");
				}
				return "";
			}
			set
			{
				if (Text != value)
				{
					if (HtmlElement != null)
					{
						HtmlElement.SetAttribute("value", value);
					}
					TextChanged?.Invoke(this, value);
					RaiseChanged();
				}
			}
		}

		public int SelectedOptionIndex
		{
			// FindIndex returns -1 when no option has the selected attribute.
			get { return HtmlElement.Options.ToList().FindIndex((o) => o.HasAttribute("selected")); }
			set
			{
				if (SelectedOptionIndex != value)
				{
					// Sets the attribute on the target option and removes it from every other one.
					// With 3 options and value 1, option 1 is marked and options 0 and 2 are
					// cleared; a value outside 0..2 clears all three.
					for (int i = 0; i < HtmlElement.Options.Count(); i++)
					{
						if (i == value)
						{
							HtmlElement.Options.ElementAt(i).SetAttribute("selected", "selected");
						}
						else
						{
							HtmlElement.Options.ElementAt(i).RemoveAttribute("selected");
						}
					}

					SelectedIndexChanged?.Invoke(this);
					RaiseChanged();
				}
			}
		}

		public override string Type => "select";

		protected override void ProcessMutation(AngleSharp.Dom.IMutationRecord record)
		{
			base.ProcessMutation(record);

			// Lower-cased, so a mutation of "selected" in any casing returns here without
			// rechecking the options.
			switch (record.AttributeName?.ToLower())
			{
				case "selected":
					{
						return;
					}
			}

			// Adding or removing child nodes, such as option elements, or a text attribute change,
			// triggers a full compare against the snapshot.
			if (record.Type == "childList" || record.AttributeName == "selected" || record.AttributeName == "text")
			{
				CheckOptionsChanged();
			}

			switch (record.AttributeName?.ToLower())
			{
				case "editable":
					{
						CheckOptionsChanged();
						return;
					}
			}
		}
	}

	public class CheckableControlHtmlElement : ControlHtmlElement
	{
		/// <summary>
		/// Accepts both checkbox and radio inputs, so the radio subclass can pass through this
		/// check.
		/// </summary>
		public CheckableControlHtmlElement(IHtmlInputElement htmlElement, MenuItemManager invokeOnUIThread) : base(htmlElement, invokeOnUIThread)
		{
			if (htmlElement.Type != "checkbox")
			{

				if (htmlElement.Type != "radio")
				{
					throw new ArgumentException("Html element is not input[type=checkbox] element!");
				}
			}
		}

		public event Action<CheckableControlHtmlElement> IsCheckedStateChanged;

		public IHtmlInputElement HtmlElement
		{
			get
			{
				return base.HtmlElement.AsHtmlInputElement();
			}
		}

		public bool IsChecked
		{
			// Checked state is read from the presence of the checked attribute.
			get { return HtmlElement.HasAttribute("checked"); }
			set
			{
				if (IsChecked != value)
				{
					if (value)
					{
						HtmlElement.SetAttribute("checked", "checked");
					}
					else
					{
						HtmlElement.RemoveAttribute("checked");
					}

					IsCheckedStateChanged?.Invoke(this);
					RaiseChanged();
				}
			}
		}

		public override string Type => "checkbox";

		protected override void ProcessMutation(AngleSharp.Dom.IMutationRecord record)
		{
			base.ProcessMutation(record);

			if (record.Type == "attributes")
			{
				var attName = record.AttributeName;
				// The match is case-sensitive, and attribute mutations other than checked are
				// ignored.
				switch (attName)
				{
					case "checked":
						{
							IsCheckedStateChanged?.Invoke(this);
							RaiseChanged();
						}
						return;
				}
			}
		}
	}

	public class RadioControlHtmlElement : CheckableControlHtmlElement
	{
		public RadioControlHtmlElement(IHtmlInputElement htmlElement, MenuItemManager invokeOnUIThread) : base(htmlElement, invokeOnUIThread)
		{
			// Narrows the base check so only radio inputs are accepted.
			if (htmlElement.Type != "radio")
			{
				throw new ArgumentException("Html element is not input[type=radio] element!");
			}
		}

		public new IHtmlInputElement HtmlElement => base.HtmlElement;

		/// <summary>
		/// Maps to the input's name attribute; the setter raises no event.
		/// </summary>
		public string GroupName
		{
			get { return HtmlElement.Name; }
			set
			{
				if (GroupName != value)
				{
					HtmlElement.Name = value;
				}
			}
		}

		public override string Type => "radio";
	}

	public class ButtonControlHtmlElement : ControlHtmlElement
	{
		public ButtonControlHtmlElement(IHtmlElement htmlElement, MenuItemManager invokeOnUIThread) : base(htmlElement, invokeOnUIThread)
		{
			// Throws unless the element converts to a button element or to an input; an input must
			// also have type "button".
			if (!(htmlElement.AsHtmlButtonElement() != null || htmlElement.AsHtmlInputElement() != null) || (htmlElement.AsHtmlInputElement() != null && htmlElement.AsHtmlInputElement().Type != "button"))
			{
				throw new ArgumentException("Html element is not button element!");
			}
		}

		private IHtmlButtonElement AsButtonElement => HtmlElement.AsHtmlButtonElement();
		private IHtmlInputElement AsInputElement => HtmlElement.AsHtmlInputElement();

		public event Action<ControlHtmlElement, string> ValueChanged;

		/// <summary>
		/// An input reads its value attribute. A button reads its value attribute when it is
		/// non-empty, otherwise its text content. For example, a button with no value and the text
		/// OK yields "OK", and one with value "x" yields "x".
		/// </summary>
		public string Value
		{
			get
			{
				if (AsInputElement != null)
				{
					return AsInputElement.GetAttribute("value");
				}
				else if (!String.IsNullOrEmpty(AsButtonElement.GetAttribute("value")))
				{
					return AsButtonElement.GetAttribute("value");
				}
				else
				{
					return AsButtonElement.TextContent;
				}
			}
			set
			{
				// Writes to the same place the getter reads, so a set followed by a get returns
				// the new value. Only ValueChanged is raised here, not RaiseChanged.
				if (Value != value)
				{
					if (AsInputElement != null)
					{
						AsInputElement.SetAttribute("value", value);
					}
					else if (!String.IsNullOrEmpty(AsButtonElement.GetAttribute("value")))
					{
						AsButtonElement.SetAttribute("value", value);
					}
					else
					{
						AsButtonElement.TextContent = value;
					}
					ValueChanged?.Invoke(this, value);
				}
			}
		}

		public override string Type => "button";

		public void Click()
		{
			// Forwards the click to whichever conversion succeeds.
			AsInputElement?.DoClick();

			AsButtonElement?.DoClick();
		}

		protected override void ProcessMutation(AngleSharp.Dom.IMutationRecord record)
		{
			base.ProcessMutation(record);

			// A value attribute change or a child-list change (which can alter the button's text)
			// both report the recomputed Value.
			if (record.Type == "attributes")
			{
				if (record.AttributeName == "value")
				{
					ValueChanged?.Invoke((ControlHtmlElement)this, Value);
				}
			}
			else if (record.Type == "childList")
			{
				ValueChanged?.Invoke((ControlHtmlElement)this, Value);
			}
		}
	}

	public class RangeControlHtmlElement : ControlHtmlElement
	{
		/// <summary>
		/// Public delegate fields, not events, so any caller can assign or invoke them directly.
		/// </summary>
		public System.Action<RangeControlHtmlElement, float> MinChanged;
		public System.Action<RangeControlHtmlElement, float> MaxChanged;
		public System.Action<RangeControlHtmlElement, float> StepChanged;
		public System.Action<RangeControlHtmlElement, float> ValueChanged;

		/// <summary>
		/// Unlike the other wrappers, the constructor does not check the input type.
		/// </summary>
		public RangeControlHtmlElement(IHtmlInputElement htmlElement, MenuItemManager invokeOnUIThread) : base(htmlElement, invokeOnUIThread)
		{
		}

		public new IHtmlInputElement HtmlElement => base.HtmlElement.AsHtmlInputElement();

		public float Min
		{
			// Parsed with the invariant culture, so "0.5" is read the same under any thread
			// culture. Parsing throws when the attribute is missing or not a number; the setters
			// below format values with the same culture.
			get { return float.Parse(HtmlElement.GetAttribute("min"), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture); }
			set
			{
				// The comparison calls the getter, so it parses the current attribute before
				// writing.
				if (Min != value)
				{
					HtmlElement.SetAttribute("min", value.ToString(System.Globalization.CultureInfo.InvariantCulture));
				}
			}
		}

		public float Max
		{
			get { return float.Parse(HtmlElement.GetAttribute("max"), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture); }
			set
			{
				if (Max != value)
				{
					HtmlElement.SetAttribute("max", value.ToString(System.Globalization.CultureInfo.InvariantCulture));
				}
			}
		}

		public float Step
		{
			get { return float.Parse(HtmlElement.GetAttribute("step"), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture); }
			set
			{
				if (Step != value)
				{
					HtmlElement.SetAttribute("step", value.ToString(System.Globalization.CultureInfo.InvariantCulture));
				}
			}
		}

		public float Value
		{
			get { return float.Parse(HtmlElement.GetAttribute("value"), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture); }
			set
			{
				if (Value != value)
				{
					HtmlElement.SetAttribute("value", value.ToString(System.Globalization.CultureInfo.InvariantCulture));
				}
			}
		}

		public override string Type => "range";

		protected override void ProcessMutation(AngleSharp.Dom.IMutationRecord record)
		{
			base.ProcessMutation(record);

			if (record.Type == "attributes")
			{
				// Each of the four attribute names maps to its own delegate, which receives the
				// freshly parsed value.
				switch (record.AttributeName)
				{
					case "min":
						{
							MinChanged(this, Min);
						}
						return;
					case "max":
						{
							MaxChanged(this, Max);
						}
						return;
					case "step":
						{
							StepChanged(this, Step);
						}
						return;
					case "value":
						{
							ValueChanged(this, Value);
						}
						return;
				}
			}
		}
	}
}
