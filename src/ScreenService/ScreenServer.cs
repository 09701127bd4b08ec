/*
 * Server side of the screen service, which produces a page by running its script with a prepared
 * set of named arguments. GetPage creates a per-request AlertScriptHelper and collects arguments
 * from ScriptAddins, ScriptAddinSetters, helper callbacks and request data. It resolves a page
 * path without an extension to index.htm under that path, then loads the script through the
 * loader. OnScriptAboutToLoad subscribers get the engine before the script runs. If the script
 * yields HTML of at most one character, the request is retried as AlertTemplate.htm. DoAction is
 * the same as GetPage, and the resource methods read through the loader.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Remoting;
using Seldevel.PacketGenerator;
using Seldevel.Settings;
using System.Dynamic;
using NGraphics;
using System.IO;
using MetaUI;
using System.Xml.Schema;
using Seldevel.Model;

namespace ScreenService
{
    public class ScreenServer : RemotableService, IScreenService
    {
        /// <summary>
        /// Per-request state shared with the running script. The callbacks it exposes write into
        /// Result and Traits, and MetaDataSet records whether the script supplied settings, so
        /// GetPage can fill them in afterward.
        /// </summary>
        protected internal class AlertScriptHelper
        {
            protected internal CoreLib.OptionsService Result;
            protected internal bool MetaDataSet;
            protected internal CoreLib.CommandScope _loader;
            protected internal string pageName;
            protected internal CoreLib.DomainInvoker template;
            protected internal IScreenRequest request;
            protected internal MetaUI.TraitTree Traits;

            public AlertScriptHelper()
            {
            }

            /// <summary>
            /// Wraps data in a new MetaSettings, keeping null as null. It pushes the result to the
            /// template as "modelData" and sets MetaDataSet, so GetPage will not replace the
            /// settings afterward.
            /// </summary>
            public void SetMetaData(object data)
            {
                if (data == null)
                    Result.EditableSettings = null;
                else
                    Result.EditableSettings = new MetaUI.MetaSettings(data);
                template.captionInstance.NavigateCondition("modelData", Result.EditableSettings);
                MetaDataSet = true;
            }

            public void MergeTraitsFromFile(string Filename, string mergePath)
            {
                string traitStr = _loader.BatchBuildServer(Filename);
                MergeTraitsFromString(traitStr, mergePath);
            }

            public void MergeTraitsFromString(string traitStr, string mergePath)
            {
                // The first merge becomes the whole tree. Later ones merge into it under the node
                // at mergePath, or with a null parent when mergePath is empty.
                if (Traits == null)
                {
                    Traits = JsonConvert.DeserializeObject<TraitTree>(traitStr);
                    Traits.Settings = this.Result.EditableSettings;
                }
                else
                {
                    Trait parent = null;
                    if (!string.IsNullOrEmpty(mergePath))
                        parent = this.Traits.Root[mergePath];

                    // Strips byte-order marks and zero-width spaces from both ends before parsing.
                    traitStr = traitStr.Trim('\uFEFF', '\u200B');
                    TraitTree traits = JsonConvert.DeserializeObject<TraitTree>(traitStr);
                    traits.Settings = this.Result.EditableSettings;
                    Traits.MergeTraits(traits, parent, false);
                }

                // Pushes the current root back to the template as "traits", so the script sees the
                // merged tree.
                template.captionInstance.NavigateCondition("traits", Traits.Root);
            }
        }


        private CoreLib.ScriptLoadedHandler ig;
        public Dictionary<string, object> ScriptAddins = new Dictionary<string, object>();
        /// <summary>
        /// Each setter runs on every GetPage call, so its value is fresh per request.
        /// </summary>
        public Dictionary<string, Func<object>> ScriptAddinSetters = new Dictionary<string, Func<object>>();
        private CoreLib.CommandScope _loader;

        public ScreenServer(CoreLib.CommandScope loader, IServerTransport transport)
            : base(transport, "ScreenService", true)
        {
            _loader = loader;
        }

        public event CoreLib.ScriptLoadedHandler OnScriptAboutToLoad
        {
            add
            {
                CoreLib.ScriptLoadedHandler origEvent;
                CoreLib.ScriptLoadedHandler wantedEvent;
                do
                {
                    origEvent = this.ig;
                    wantedEvent = (CoreLib.ScriptLoadedHandler)Delegate.Combine(origEvent, value);
                } while (origEvent != System.Threading.Interlocked.CompareExchange(ref this.ig, wantedEvent, origEvent));
            }
            remove
            {
                CoreLib.ScriptLoadedHandler origEvent;
                CoreLib.ScriptLoadedHandler wantedEvent;
                do
                {
                    origEvent = this.ig;
                    wantedEvent = (CoreLib.ScriptLoadedHandler)Delegate.Remove(origEvent, value);
                } while (origEvent != System.Threading.Interlocked.CompareExchange(ref this.ig, wantedEvent, origEvent));
            }
        }

        public CoreLib.CommandScope ResourceLoader
        {
            get { return _loader; }
        }

        public bool DebugEnabled { get; set; }


        public IScreenResponse DoAction(IScreenRequest request)
        {
            // Actions are handled exactly like page requests.
            return GetPage(request);
        }


        public IScreenResponse GetPage(IScreenRequest request)
        {
            AlertScriptHelper scriptHelper = new AlertScriptHelper();
            scriptHelper.Result = new CoreLib.OptionsService();
            scriptHelper.request = request;
            scriptHelper.MetaDataSet = false;
            scriptHelper.pageName = Path.GetFileNameWithoutExtension(request.Page);
            scriptHelper._loader = this._loader;

            Dictionary<string, object> args = new Dictionary<string, object>();
            // Dictionary.Add throws on a duplicate key, so addin names must not repeat across both
            // dictionaries or match any fixed argument name added below.
            ScriptAddins.ToList().ForEach(x => args.Add(x.Key, x.Value));
            ScriptAddinSetters.ToList().ForEach(x => args.Add(x.Key, x.Value()));
            // The helper is new, so Traits is null here and the script starts with a null "traits"
            // value until it merges some.
            args.Add("traits", scriptHelper.Traits != null ? scriptHelper.Traits.Root : null);
            args.Add("mergeTraitsFromFile", new Action<string, string>(scriptHelper.MergeTraitsFromFile));
            args.Add("mergeTraitsFromString", new Action<string, string>(scriptHelper.MergeTraitsFromString));
            args.Add("setMetaData", new Action<object>(scriptHelper.SetMetaData));
            args.Add("modelData", request.EditableSettings);
            args.Add("loadedData", request.WorkingStateData);
            // Both names refer to the same WorkingStateData object, so a change through one is
            // seen through the other.
            args.Add("previouslyLoadedData", request.WorkingStateData);
            args.Add("requestParams", request.RequestParams ?? new ExpandoObject());
            args.Add("initWorkingStateData", CoreLib.BitmapProvider.PacketGenerators);
            // Network data is added only for non-alert pages: the default interface first, then
            // those from MemoryHelper.CloneFile, whose error callback does nothing.
            if (!request.ForAlerts)
            {
                List<CoreLib.StreamInfo> netInterfaces = new List<CoreLib.StreamInfo>();
                netInterfaces.Add(new DefaultNetworkInterfaceData());
                netInterfaces.AddRange(CoreLib.MemoryHelper.CloneFile((ex) => { }));
                args.Add("networkInterfaces", netInterfaces);
            }

            scriptHelper.template = new CoreLib.DomainInvoker(this.DebugEnabled);
            // Example: Page "setup" becomes "setup" combined with "index.htm", a null Page becomes
            // "index.htm", and "setup.htm" is left unchanged. This rewrites the caller's request
            // object.
            if (string.IsNullOrEmpty(Path.GetExtension(request.Page ?? "")))
                request.Page = Path.Combine(request.Page ?? "", "index.htm");

            string jsScript = this._loader.BatchBuildServer(request.Page);
            // Subscribers receive the engine, the loader and the template's NavigateCondition
            // before the script runs, so they can add values first.
            this.ig?.Invoke(scriptHelper.template.captionInstance.JintEngine, _loader, scriptHelper.template.NavigateCondition);

            scriptHelper.Result.HTML = scriptHelper.template.IncreaseTextFile(request.Page, jsScript, args, _loader);
            scriptHelper.Result.WorkingStateData = request.WorkingStateData;

            // Example: page "foo.htm" returning "" is retried with "AlertTemplate.htm". That call
            // makes ForAlerts true, and recursion stops there because the page now matches.
            if ((string.IsNullOrEmpty(scriptHelper.Result.HTML) || scriptHelper.Result.HTML.Length <= 1) && request.Page != "AlertTemplate.htm")
            {
                // Unknown/invalid alert screen -> default to generic dialog
                request.Page = "AlertTemplate.htm";
                return GetPage(request);
            }

            // If the script never called setMetaData and the request carries settings, they are
            // passed through and Traits is serialized, which gives JSON null when nothing was
            // merged. Otherwise SetMetaData(null) clears the settings and notifies the template.
            if (scriptHelper.MetaDataSet == false)
            {
                if (request.EditableSettings != null)
                {
                    scriptHelper.Result.EditableSettings = request.EditableSettings;
                    scriptHelper.Result.SerializedTraits = JsonConvert.SerializeObject(scriptHelper.Traits);
                    scriptHelper.MetaDataSet = true; // no more updates necessary
                }
                else
                    scriptHelper.SetMetaData(request.EditableSettings);
            }
            return scriptHelper.Result;
        }

        public string GetStringResource(string resource)
        {
            return _loader.BatchBuildServer(resource);
        }

        public byte[] GetBinaryResource(string resource)
        {
            // Binary resources go through the loader's ExtractTemplate, whereas string resources
            // use BatchBuildServer.
            var resourceData = _loader.ExtractTemplate(resource);
            return resourceData;
        }
    }
}
