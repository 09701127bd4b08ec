/*
 * Connects an AngleSharp DOM to a LiteHtml container by wrapping the form elements of a parsed
 * page in ControlHtmlElement objects, stored in a dictionary keyed by an integer tag ident.
 * NavigateCondition parses a page, walks it to register controls, and attaches mutation observers
 * so that later added, removed or re-attributed elements keep the dictionary in step; the page is
 * then rendered from the document's outer HTML. While rendering, LiteHtml calls back into
 * ShouldCreateElement and CreateElement, and CreateElement returns the ident of a registered
 * control named in an element's attributes. Control clicks, control changes and "cmd:" anchors
 * pass script text to JSEngine, which must be assigned (for example by UpdateOutline) before those
 * events arrive.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AngleSharp;
using AngleSharp.Html.Parser;
using AngleSharp.Html.Dom;
using Seldevel.ScriptedDOMPage;
using System.IO;
using System.Xml.XPath;
using Jint;
using Jint.Native;

namespace CoreLib {
    /// <summary>
    /// This class act as a bridge component between the LiteHTML and AngleSharp
    /// </summary>
    /// <remarks>
    /// The rendered HTML document should not be changed by other components.
    /// This class is intended to be a controller
    /// of the LiteHTML component and other related components.
    /// At the moment it is coupled with the
    /// <see cref="ControlHtmlElement"/> class
    /// hierarchy as a local controller of imported controls.
    /// </remarks>
    public class StreamDictionary : AssistantService
    {

        LiteHtmlSharp.Container m_LiteHtmlContainer;
        public LiteHtmlSharp.Container LiteHtmlContainer
        {
            get { return m_LiteHtmlContainer; }
            private set { m_LiteHtmlContainer = value; }
        }

        /// <summary>
        /// Maps each registered control's LiteHtmlTagIdent to the control; RegisterControl adds
        /// entries, while UnregisterControls and ClearControls remove them.
        /// </summary>
        Dictionary<int, ControlHtmlElement> m_ControlsDictionary = new Dictionary<int, ControlHtmlElement>();
        DeploymentEventArgs m_JsEngine;
        public DeploymentEventArgs JSEngine
        {
            get { return m_JsEngine; }
            set { m_JsEngine = value; }
        }
        /// <summary>
        /// Attribute whose value is parsed with int.Parse and used as a key into the control
        /// dictionary, so a non-numeric value throws FormatException wherever it is read.
        /// </summary>
        public const string captionInstance = "data-control-ident";
        HtmlParser m_HtmlParser;
        AngleSharp.Html.Dom.IHtmlDocument m_Document;

        #region private Events

        /// <summary>
        /// Backing delegates for the public events below; each is raised only when it has at least
        /// one subscriber.
        /// </summary>
        private Action<ControlHtmlElement> m_OnAllocateSolution;

        private Action<ControlHtmlElement> m_OnRegisterPackage;

        private Action<string> m_OnExtractTemplate;

        private Action m_OnCloneFile;

        private Action<string> m_OnPrintAddin;

        private Action m_OnRegisterTextFile;

        private Action m_OnCleanComponent;

        #endregion

        #region public Events

        /// <summary>
        /// Public delegate fields that callers may assign or combine directly; the matching Raise
        /// methods invoke them only when they are non-null.
        /// </summary>
        public Action variableHeader;

        public Action childUserData;

        public Action firstName;

        public Action syncObjectList;

        public Action currentPath;

        public Action parentColor;

        #endregion

        #region public Event Registration 

        /// <summary>
        /// Events with explicit add and remove accessors that combine handlers into or remove them
        /// from the private delegate fields above.
        /// </summary>
        public event Action<ControlHtmlElement>  AllocateSolution
        {
            add { m_OnAllocateSolution += value; }
            remove { m_OnAllocateSolution -= value; }
        }

        public event Action<ControlHtmlElement>  RegisterPackage
        {
            add { m_OnRegisterPackage += value; }
            remove { m_OnRegisterPackage -= value; }
        }

        public event Action<string>  ExtractTemplate
        {
            add { m_OnExtractTemplate += value; }
            remove { m_OnExtractTemplate -= value; }
        }

        public event Action CloneFile
        {
            add { m_OnCloneFile += value; }
            remove { m_OnCloneFile -= value; }
        }

        public event Action<string>  PrintAddin
        {
            add { m_OnPrintAddin += value; }
            remove { m_OnPrintAddin -= value; }
        }

        public event Action RegisterTextFile
        {
            add { m_OnRegisterTextFile += value; }
            remove { m_OnRegisterTextFile -= value; }
        }

        public event Action CleanComponent
        {
            add { m_OnCleanComponent += value; }
            remove { m_OnCleanComponent -= value; }
        }

        #endregion

        #region constructor code part
        /// <summary>
        /// Invoked with a callback that runs mutation processing; when null, mutations are
        /// processed inline. It is also passed to every control that CreateControl builds.
        /// </summary>
        MenuItemManager m_OnScriptUpdate;

        /// <summary>
        /// Extra control types appended to the four built-in ones when UpdateOutline builds the
        /// script engine object.
        /// </summary>
        Type[] m_ViewTypeObjects;


        public StreamDictionary(LiteHtmlSharp.Container container, MenuItemManager dispatcher, Type[] viewTypes)
        {
            m_ViewTypeObjects = viewTypes;
            LiteHtmlContainer = container;
            m_OnScriptUpdate = dispatcher;

            // Hooks LiteHtml's element-creation callbacks and anchor clicks before any page is
            // rendered, so the first Render call already reports back to this object.
            LiteHtmlContainer.ShouldCreateElementCallback = this.ShouldCreateElement;
            LiteHtmlContainer.CreateElementCallback = new LiteHtmlSharp.CreateElementDelegate(this.CreateElement);
            LiteHtmlContainer.AnchorClicked += this.OnAnchorClicked;
            // The browsing context uses SynchronousEventLoop, so any work AngleSharp enqueues runs
            // at once on the calling thread instead of waiting for a loop to spin.
            m_HtmlParser = new HtmlParser(new HtmlParserOptions(), AngleSharp.BrowsingContext.New(AngleSharp.Configuration.Default.With<AngleSharp.Browser.IEventLoop>((c) => new SynchronousEventLoop())));
        }

        /// <summary>
        /// Only links starting with "cmd:" (in any case) are handled; all other links are ignored.
        /// </summary>
        void OnAnchorClicked(string link)
        {
            if (link.StartsWith("cmd:", StringComparison.OrdinalIgnoreCase))
            {
                // Splitting on the prefix with a count of 2 and removing empty entries keeps the
                // text after it, e.g. "cmd:save" gives "save".
                var command = link.Split(new[] { "cmd:" }, 2, StringSplitOptions.RemoveEmptyEntries)[0];
                // The engine name is built from the full link, prefix included, e.g.
                // "callcmd:save", while only the stripped command is passed on.
                JSEngine.EngineName = "call" + link;
                var result = JSEngine.CleanComponent(command);
            }
        }

        /// <summary>
        /// Copies LiteHtml's layout (position and size) onto each registered control; a control
        /// whose ident has no element info keeps its previous rectangle.
        /// </summary>
        public void IncreaseTextFile()
        {
            foreach (var ctrl in m_ControlsDictionary.Values)
            {
                var elementInfo = LiteHtmlContainer.Document.GetElementInfo(ctrl.LiteHtmlTagIdent);
                if (elementInfo != null)
                    ctrl.SetRect(elementInfo.PosX, elementInfo.PosY, elementInfo.Width, elementInfo.Height);
            }
        }

        public void UpdateOutline()
        {
            // The four built-in control types come first and the constructor's extra types follow,
            // in their given order.
            var viewTypes = new[] { typeof(SelectControlHtmlElement), typeof(TextBoxControlHtmlElement), typeof(CheckableControlHtmlElement), typeof(RadioControlHtmlElement) }.Concat(m_ViewTypeObjects);

            // Replaces any previous engine object, so handlers that read JSEngine afterwards use
            // this new one.
            this.m_JsEngine = new DeploymentEventArgs(null, viewTypes, false);
            JSEngine.EngineName = "control";

        }

        /// <summary>
        /// Loads a page: its controls are registered, later changes to the document are watched,
        /// and the page is rendered.
        /// </summary>
        public void NavigateCondition(string html)
        {
            // Signals removal to the controls of the previous page before the document is
            // replaced; on the first call there is no document and nothing happens.
            ClearControls();
            m_Document = m_HtmlParser.ParseDocument(html);
            RegisterControls(m_Document.DocumentElement);
            // One observer covers the whole tree for inserted and removed nodes; attribute changes
            // are watched per control by RegisterControl.
            new AngleSharp.Dom.MutationObserver(OnMutation).Connect(m_Document.DocumentElement, childList: true, subtree: true);
            InsertToolbar();
        }

        /// <summary>
        /// Re-renders the current document; it needs NavigateCondition to have set m_Document
        /// first.
        /// </summary>
        public void InsertToolbar()
        {
            LiteHtmlContainer.Render(m_Document.DocumentElement.OuterHtml);
        }
        #endregion

        /// <summary>
        /// Each control receives TriggerRemovedFromDom before the dictionary is emptied, so no
        /// control is dropped without being notified.
        /// </summary>
        private void ClearControls()
        {
            if (m_Document != null)
            {
                foreach (var ctrl in m_ControlsDictionary.Values)
                {
                    ctrl.TriggerRemovedFromDom();
                }
                m_ControlsDictionary.Clear();
            }
        }

        /// <summary>
        /// Parses HTML in the context of parent, appends every resulting top-level node to it in
        /// order, and returns those nodes.
        /// </summary>
        private AngleSharp.Dom.INode[] AppendFragment(AngleSharp.Dom.IElement parent, string html)
        {
            // The nodes are copied into an array first, so the append loop does not iterate the
            // parser's result while the nodes are moved into parent.
            var nodes = m_HtmlParser.ParseFragment(html, parent).ToArray<AngleSharp.Dom.INode>();
            foreach (var node in nodes)
            {
                parent.AppendChild(node);
            }
            return nodes;
        }

        /// <summary>
        /// Depth-first search returning the first registered control at or below node, checking the
        /// node itself before its children.
        /// </summary>
        private ControlHtmlElement FindControl(AngleSharp.Dom.INode node)
        {
            var ctrl = node as IHtmlElement;
            if (ctrl != null)
            {
                if (ctrl.HasAttribute(captionInstance) == true)
                {
                    // The parsed attribute value is used directly as the dictionary key; an
                    // element whose ident is not registered falls through to the search of its
                    // children.
                    var controlId = int.Parse(ctrl.GetAttribute(captionInstance));
                    ControlHtmlElement result = null;
                    if (m_ControlsDictionary.TryGetValue(controlId, out result))
                        return result;

                }
            }
            // Select and FirstOrDefault are lazy, so the search stops at the first subtree that
            // yields a control.
            return node.ChildNodes.Select<AngleSharp.Dom.INode, ControlHtmlElement>(this.FindControl).FirstOrDefault<ControlHtmlElement>((c) => c != null);
        }

        /// <summary>
        /// Appends the fragment and returns the first registered control found among the new nodes,
        /// or null; a control is found only if it is already in the dictionary when the search
        /// runs.
        /// </summary>
        private ControlHtmlElement AppendHtml(AngleSharp.Dom.IElement parent, string html)
        {
            return this.AppendFragment(parent, html)
                .Select<AngleSharp.Dom.INode, ControlHtmlElement>(new Func<AngleSharp.Dom.INode, ControlHtmlElement>(this.FindControl))
                .FirstOrDefault<ControlHtmlElement>((e) => e != null);
        }

        private void OnMutation(AngleSharp.Dom.IMutationRecord[] mutations, AngleSharp.Dom.MutationObserver observer)
        {
            // Without a dispatcher, mutations are handled immediately on the thread that reported
            // them; otherwise handling is wrapped in a callback and passed to the dispatcher.
            if (m_OnScriptUpdate == null)
            {
                this.ProcessMutations(mutations, observer);
            }
            else
            {
                m_OnScriptUpdate(() => this.ProcessMutations(mutations, observer));
            }
        }

        /// <summary>
        /// Registers node itself if it is an HTML element, then recurses into all of its children,
        /// so every control in the subtree is registered.
        /// </summary>
        private void RegisterControls(AngleSharp.Dom.INode node)
        {
            var elem = node as IHtmlElement;
            if (elem != null)
            {
                this.RegisterControl(elem);
            }

            foreach (var list in node.ChildNodes)
            {
                this.RegisterControls(list);
            }
        }

        /// <summary>
        /// Mirror of RegisterControls: for each element in the subtree that carries the ident
        /// attribute and has a registered control, the control is notified and then dropped.
        /// </summary>
        private void UnregisterControls(AngleSharp.Dom.INode node)
        {
            var elem = node as IHtmlElement;
            if (elem != null)
            {
                if (elem.HasAttribute(captionInstance))
                {
                    var controlId = int.Parse(elem.GetAttribute(captionInstance));
                    ControlHtmlElement ctrl;
                    if (m_ControlsDictionary.TryGetValue(controlId, out ctrl))
                    {
                        ctrl.TriggerRemovedFromDom();
                        // The entry is removed by the control's own LiteHtmlTagIdent, which is the
                        // key it was stored under in RegisterControl.
                        m_ControlsDictionary.Remove(ctrl.LiteHtmlTagIdent);
                    }
                }
            }

            foreach (var child in node.ChildNodes)
            {
                this.UnregisterControls(child);
            }
        }

        /// <summary>
        /// Handles only "childList" and "attributes" records; any other record type is ignored.
        /// </summary>
        private void ProcessMutations(AngleSharp.Dom.IMutationRecord[] mutations, AngleSharp.Dom.MutationObserver observer)
        {
            foreach (var change in mutations)
            {
                // Added subtrees are registered before removed ones are unregistered within each
                // record.
                if (change.Type == "childList")
                {
                    if (change.Added != null)
                    {
                        foreach (var item in change.Added)
                        {
                            this.RegisterControls(item);
                        }
                    }

                    if (change.Removed != null)
                    {
                        foreach (var item in change.Removed)
                        {
                            this.UnregisterControls(item);
                        }
                    }
                }
                else if (change.Type == "attributes")
                {
                    //see if the element which has been changed is a semantic control
                    var elem = change.Target as IHtmlElement;
                    if (elem != null)
                    {
                        if (elem.HasAttribute(captionInstance))
                        {
                            // Only elements whose ident attribute parses to a registered key are
                            // forwarded; the changed attribute's name goes with them so the
                            // control can react to it.
                            var controlId = int.Parse(elem.GetAttribute(captionInstance));
                            ControlHtmlElement ctrl;
                            if (m_ControlsDictionary.TryGetValue(controlId, out ctrl))
                            {
                                ctrl.DoAttributeChanged(ctrl, elem, change.AttributeName);
                            }
                        }

                    }

                }
            }
        }

        /// <summary>
        /// Elements that CreateControl does not map to a control type are skipped with no side
        /// effects.
        /// </summary>
        void RegisterControl(IHtmlElement element)
        {
            var ctrl = this.CreateControl(element);
            if (ctrl != null)
            {
                ctrl.LiteHtmlContainer = this.LiteHtmlContainer;
                ctrl.Clicked += this.OnControlClicked;
                ctrl.Changed += this.OnControlChanged;
                // Dictionary.Add throws if a control with the same LiteHtmlTagIdent is already
                // registered.
                m_ControlsDictionary.Add(ctrl.LiteHtmlTagIdent, ctrl);
                // AllocateSolution subscribers see the control only after it is in the dictionary,
                // so lookups made from the handler can already find it.
                if (m_OnAllocateSolution != null)
                    m_OnAllocateSolution(ctrl);

                // A separate observer per control element reports its attribute changes to
                // OnMutation.
                new AngleSharp.Dom.MutationObserver(OnMutation).Connect(element, attributes: true);
            }

        }

        /// <summary>
        /// Runs the control's change expression through JSEngine, naming the run by control ID plus
        /// "onchange"; an empty or null expression does nothing.
        /// </summary>
        void OnControlChanged(ControlHtmlElement control)
        {
            if (!string.IsNullOrEmpty(control.OnChangeExpression))
            {
                JSEngine.EngineName = control.ID + "onchange";
                var result = JSEngine.CleanComponent(control.OnChangeExpression);

            }
        }

        /// <summary>
        /// Same as OnControlChanged, for click expressions, with "onclick" appended to the control
        /// ID.
        /// </summary>
        void OnControlClicked(ControlHtmlElement control)
        {
            if (!string.IsNullOrEmpty(control.OnClickExpression))
            {
                JSEngine.EngineName = control.ID + "onclick";
                var result = JSEngine.CleanComponent(control.OnClickExpression);

            }
        }

        /// <summary>
        /// Maps an AngleSharp element to a control wrapper: input elements by their type attribute,
        /// then textarea, select and button elements; anything else returns null.
        /// </summary>
        ControlHtmlElement CreateControl(IHtmlElement element)
        {
            var ele = element as IHtmlInputElement;
            if (ele != null)
            {

                // An input with an unlisted type (for example hidden or password) returns null
                // here and never reaches the textarea, select or button checks.
                switch (ele.Type)
                {
                    case "text":
                    case "search":
                    case "number":
                        return new TextBoxControlHtmlElement(ele, m_OnScriptUpdate);
                    case "checkbox":
                        return new CheckableControlHtmlElement(ele, m_OnScriptUpdate);
                    case "radio":
                        return new RadioControlHtmlElement(ele, m_OnScriptUpdate);
                    case "button":
                        return new ButtonControlHtmlElement(ele, m_OnScriptUpdate);
                    case "range":
                        return new RangeControlHtmlElement(ele, m_OnScriptUpdate);
                    default:
                        return null;
                }
            }

            // Textareas share the single-line text box wrapper.
            if (element is IHtmlTextAreaElement)
            {
                return new TextBoxControlHtmlElement(element, m_OnScriptUpdate);
            }

            if (element is IHtmlSelectElement)
            {
                return new SelectControlHtmlElement(element, m_OnScriptUpdate);
            }

            if (element is IHtmlButtonElement)
            {
                return new ButtonControlHtmlElement(element, m_OnScriptUpdate);
            }
            return null;

        }

        /// <summary>
        /// Pairs a position with an element; IsInsertTarget and IsAppendTarget read only Position.
        /// </summary>
        class InsertionPoint
        {
            public int Position;
            public AngleSharp.Dom.IElement Element;
        }

        /// <summary>
        /// LiteHtml callback that names the four tags whose creation is reported back to
        /// CreateElement; the comparison ignores case.
        /// </summary>
        bool ShouldCreateElement(string tag)
        {
            //the #text element is added to root to keep the text node;
            //it breaks querySelectorAll currently so.....
            var elemName = tag.ToLowerInvariant();
            if (elemName == "#document-fragment" ||
                elemName == "input" ||
                elemName == "#text" ||
                elemName == "style")
                return true;

            return false;
        }

        /// <summary>
        /// LiteHtml callback that returns the ident of the registered control named in the
        /// attributes, or 0 when there is none.
        /// </summary>
        int CreateElement(string tag, string attributes, LiteHtmlSharp.ElementInfo elementInfo)
        {

            // An element without attributes cannot carry the ident, so it maps to 0 at once.
            if (string.IsNullOrEmpty(attributes))
                return 0;

            //quick and dirty find the controlId in attributes
            var lines = attributes.Split('\n');
            // The attribute string is read as one name=value pair per line.
            foreach (var attribute in lines)
            {
                // Only the text before a second '=' is kept as the value, e.g. "a=b=c" yields "b".
                var values = attribute.Split('=');
                if (values.Length > 1)
                {
                    // The name is lowercased before comparing, so any casing of the ident
                    // attribute matches.
                    if (values[0].ToLower() == StreamDictionary.captionInstance)
                    {

                        // For a line such as "data-control-ident=5", the value 5 is parsed;
                        // int.Parse throws if the value is not a plain integer.
                        var controlId = int.Parse(values[1]);
                        ControlHtmlElement result = null;
                        if (m_ControlsDictionary.TryGetValue(controlId, out result))
                        {
                            this.m_OnRegisterPackage?.Invoke(result);
                            return controlId;
                        }
                        // The first ident line decides the result: an unregistered ident returns 0
                        // without looking at later lines.
                        return 0;


                    }
                }
            }
            return 0;
        }

        /// <summary>
        /// The Raise methods call their delegate only when it has subscribers, so raising with none
        /// attached does nothing.
        /// </summary>
        void RaiseCloneFile()
        {
            m_OnCloneFile?.Invoke();
        }

        void RaisePrintAddin(string text)
        {
            m_OnPrintAddin?.Invoke(text);
        }

        void RaiseVariableHeader()
        {
            variableHeader?.Invoke();
        }

        void RaiseCurrentPath()
        {
            currentPath?.Invoke();
        }
        
        void RaiseFirstName()
        {
            firstName?.Invoke();
        }

        void RaiseSyncObjectList()
        {
            syncObjectList?.Invoke();
        }
        
        void RaiseChildUserData()
        {
            childUserData?.Invoke();
        }
       
        void RaiseRegisterTextFile()
        {
            if (m_OnRegisterTextFile != null)
            {
                m_OnRegisterTextFile();
            }
        }


        /// <summary>
        /// Runs the selector against the current document and returns the matches as an array in
        /// document order.
        /// </summary>
        AngleSharp.Dom.IElement[] QuerySelectorAll(string selector)
        {
            return m_Document.QuerySelectorAll(selector).ToArray();
        }

        /// <summary>
        /// Linear scan returning the first control whose ID equals id, in dictionary enumeration
        /// order, or null.
        /// </summary>
        ControlHtmlElement GetControlById(string id)
        {
            foreach (var ctrl in m_ControlsDictionary.Values)
            {
                if (ctrl.ID == id)
                {
                    return ctrl;
                }
            }
            return null;
        }

        /// <summary>
        /// Finds only the first element matching the selector; if that element is not a registered
        /// control the result is null, even when later matches are.
        /// </summary>
        ControlHtmlElement GetControlBySelector(string selector)
        {
            var source = m_Document.QuerySelector(selector);
            if (source == null)
            {
                return null;
            }

            foreach (var ctrl in m_ControlsDictionary.Values)
            {
                // Matching is by element reference, comparing each control's HtmlElement with the
                // selected element.
                if (ctrl.HtmlElement == source)
                {
                    return ctrl;
                }
            }
            return null;

        }

        /// <summary>
        /// Maps every matching element to its control and drops elements that have none, keeping
        /// document order.
        /// </summary>
        ControlHtmlElement[] GetControlsBySelector(string selector)
        {
            return m_Document.QuerySelectorAll(selector).Select(this.GetControl).Where(c => c != null).ToArray();
        }
        
        /// <summary>
        /// Reverse lookup from an element to its control by reference comparison; null input or no
        /// match yields null.
        /// </summary>
        ControlHtmlElement GetControl(AngleSharp.Dom.IElement element)
        {
            var source = element;
            if (source == null)
            {
                return null;
            }

            foreach (var ctrl in m_ControlsDictionary.Values)
            {
                if (ctrl.HtmlElement == source)
                {
                    return ctrl;
                }
            }
            return null;
        }

        public AspectManager GetScriptSource { get;  set; }

        /// <summary>
        /// Invokes parentColor only when it is set.
        /// </summary>
        void RaiseParentColor()
        {
            if (this.parentColor != null)
            {
                this.parentColor();
                return;
            }
        }

        /// <summary>
        /// Lazily yields a (name, Encoding) pair for each encoding the runtime reports, calling
        /// GetEncoding as each item is enumerated.
        /// </summary>
        static IEnumerable<Tuple<string, System.Text.Encoding>> GetEncodings()
        {
            foreach (var item in System.Text.Encoding.GetEncodings())
            {
                yield return Tuple.Create<string, System.Text.Encoding>(item.Name, item.GetEncoding());
            }
        }

        /// <summary>
        /// True only when the point's position is strictly greater than the engine's
        /// RegisterPackage value; both of these checks need JSEngine to be assigned.
        /// </summary>
        bool IsInsertTarget(InsertionPoint point)
        {
            return point.Position > m_JsEngine.RegisterPackage;
        }


        /// <summary>
        /// Uses the same comparison as IsInsertTarget, e.g. Position 3 against RegisterPackage 2
        /// gives true, and 2 against 2 gives false.
        /// </summary>
        bool IsAppendTarget(InsertionPoint point)
        {
            return point.Position > m_JsEngine.RegisterPackage;
        }

        #region classes for due compatibility and our synchronous logic
        /// <summary>
        /// Event loop that never queues work, which is why CancelAll, Shutdown and Spin have
        /// nothing to do.
        /// </summary>
        class SynchronousEventLoop : AngleSharp.Browser.IEventLoop
        {
            public SynchronousEventLoop()
            {
            }

            public void CancelAll()
            {
            }

            public void Shutdown()
            {
            }

            public void Spin()
            {
            }

            AngleSharp.Common.ICancellable AngleSharp.Browser.IEventLoop.Enqueue(Action<System.Threading.CancellationToken> action, AngleSharp.Browser.TaskPriority priority)
            {
                // The action runs to completion before Enqueue returns, with a token that can
                // never be cancelled.
                action(System.Threading.CancellationToken.None);
                return new FinishedCancellable();
            }

            /// <summary>
            /// Handle returned for work that has already run: it always reports completed and not
            /// running, and Cancel has no effect.
            /// </summary>
            class FinishedCancellable : AngleSharp.Common.ICancellable
            {
                public FinishedCancellable()
                {
                }
                public bool IsCompleted
                {
                    get
                    {
                        return true;
                    }
                }

                public bool IsRunning
                {
                    get
                    {
                        return false;
                    }
                }

                public void Cancel()
                {
                }
            }
        }


        #endregion
    }
}
