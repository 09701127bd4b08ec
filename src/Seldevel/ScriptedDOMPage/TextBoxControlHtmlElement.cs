/*
 * Wraps an HTML element as a text box control. The text lives either in an attribute or in the
 * TextContent of a related element, depending on what SelectionQueue.NavigateCondition returns for
 * the element. Setting Text or Placeholder writes to the DOM and raises the matching notification.
 * ProcessMutation raises the same notifications for changes made directly in the DOM.
 */
using AngleSharp.Dom;
using AngleSharp.Html.Dom;
using CoreLib;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Threading;

namespace Seldevel.ScriptedDOMPage
{
    public class TextBoxControlHtmlElement : ControlHtmlElement
    {
        /// <summary>
        /// Backing delegate for TextChanged; the accessors below replace it atomically instead of
        /// taking a lock.
        /// </summary>
        private Action<TextBoxControlHtmlElement, string> textChanged;
        public event Action<TextBoxControlHtmlElement, string> TextChanged
        {
            add
            {
                Action<TextBoxControlHtmlElement, string> action = textChanged;
                Action<TextBoxControlHtmlElement, string> action2;
                do
                {
                    action2 = action;
                    // Builds the combined list and publishes it only if no other thread replaced
                    // the field meanwhile; otherwise the loop retries with the newer value.
                    Action<TextBoxControlHtmlElement, string> value2 = (Action<TextBoxControlHtmlElement, string>)LineScope.NavigateCondition(Delegate.Combine(action2, value));
                    action = Interlocked.CompareExchange(ref textChanged, value2, action2);
                }
                while ((object)action != action2);
            }
            remove
            {
                Action<TextBoxControlHtmlElement, string> action = textChanged;
                Action<TextBoxControlHtmlElement, string> action2;
                do
                {
                    action2 = action;
                    // Same compare-and-retry as add, so a concurrent add or remove is not lost.
                    Action<TextBoxControlHtmlElement, string> value2 = (Action<TextBoxControlHtmlElement, string>)LineScope.NavigateCondition(Delegate.Remove(action2, value));
                    action = Interlocked.CompareExchange(ref textChanged, value2, action2);
                }
                while ((object)action != action2);
            }
        }
        /// <summary>
        /// Plain public field, so outside code can overwrite or invoke it directly, and it has no
        /// atomic update like TextChanged.
        /// </summary>
        public Action<TextBoxControlHtmlElement, string> PlaceHolderChanged;
        public override string Type => StubToken.NavigateCondition(915);
        public string Text
        {
            // Reads the attribute named by StubToken.NavigateCondition(9243) when
            // SelectionQueue.NavigateCondition yields an object, otherwise the TextContent of
            // CommandType.NavigateCondition's result.
            get => SelectionQueue.NavigateCondition(HtmlElement) != null ? HtmlElement.GetAttribute(StubToken.NavigateCondition(9243)) : CommandType.NavigateCondition(HtmlElement).TextContent;
            set
            {
                // When DeploymentToken.NavigateCondition returns false for the old and new text,
                // nothing is written and no notification fires.
                if (DeploymentToken.NavigateCondition(Text, value))
                {
                    if (SelectionQueue.NavigateCondition(HtmlElement) != null)
                    {
                        HtmlElement.SetAttribute(StubToken.NavigateCondition(9243), value);
                    }
                    else
                    {
                        CommandType.NavigateCondition(HtmlElement).TextContent = value;
                    }
                    // Handlers run after the DOM write, so reading Text inside them returns the
                    // new value.
                    textChanged?.Invoke(this, value);
                    RaiseChanged();
                }
            }
        }
        public string Placeholder
        {
            get => HtmlElement.GetAttribute(StubToken.NavigateCondition(9869));
            set
            {
                if (DeploymentToken.NavigateCondition(Placeholder, value))
                {
                    HtmlElement.SetAttribute(StubToken.NavigateCondition(9869), value);
                    PlaceHolderChanged?.Invoke(this, value);
                }
            }
        }
        /// <summary>
        /// Null whenever SelectionQueue.NavigateCondition returns null.
        /// </summary>
        public string InputType => SelectionQueue.NavigateCondition(HtmlElement)?.Type;
        protected override void ProcessMutation(IMutationRecord record)
        {
            base.ProcessMutation(record);
            // A matching attribute name or record type counts as a text change, so DOM edits
            // notify subscribers the same way the Text setter does.
            if (ConditionDictionary.NavigateCondition(record.AttributeName, StubToken.NavigateCondition(9243)) || ConditionDictionary.NavigateCondition(record.Type, StubToken.NavigateCondition(9284)))
            {
                textChanged?.Invoke(this, Text);
                RaiseChanged();
            }
            else if (ConditionDictionary.NavigateCondition(record.AttributeName, StubToken.NavigateCondition(9869)))
            {
                PlaceHolderChanged?.Invoke(this, Placeholder);
            }
        }
        public TextBoxControlHtmlElement(IHtmlElement htmlElement, MenuItemManager invokeOnUIThread)
            : base(htmlElement, invokeOnUIThread)
        {
            // Throws when both lookups are null, or when SelectionQueue's result exists but its
            // Type is not one of the four listed values.
            if (SelectionQueue.NavigateCondition(HtmlElement) == null && CommandType.NavigateCondition(HtmlElement) == null || (SelectionQueue.NavigateCondition(HtmlElement) != null && !(new string[4]
            {
                StubToken.NavigateCondition(915),
                StubToken.NavigateCondition(9892),
                StubToken.NavigateCondition(9909),
                StubToken.NavigateCondition(9922)
            }).Contains(SelectionQueue.NavigateCondition(HtmlElement).Type)))
            {
                throw new ArgumentException(StubToken.NavigateCondition(9933));
            }
        }
    }
}
