/*
 * Request object for the screen service that carries a page path plus editable settings,
 * working-state data and request parameters. Each of the last three exists in live form and in a
 * string form. BeforeSerialize fills the strings from the live values: JSON for the two
 * ExpandoObjects, and MetaSettings.Serialize(false) for the settings. AfterDeserialize rebuilds
 * the live values from the strings, so the two calls must bracket any transport of the object.
 * ForAlerts reports whether the page path contains "AlertTemplate".
 */
using System;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Remoting;
using ScreenService;
using System.Dynamic;
using NGraphics;
using System.Xml.Schema;
using Seldevel.PacketGenerator;
using Seldevel.Model;
using Seldevel.Settings;

namespace CoreLib
{
    [ConstructClass(ConstructType.LocalOnly)]
    public class PaneHelper : ScreenService.IScreenRequest
    {
        private string captionInstance;
        private string uriPosition;
        private MetaUI.MetaSettings ib;
        private string variableHeader;
        private string childUserData;
        /// <summary>
        /// Starts as an empty object, so a new request has non-null WorkingStateData, while
        /// RequestParams starts null.
        /// </summary>
        System.Dynamic.ExpandoObject ic = new System.Dynamic.ExpandoObject();
        System.Dynamic.ExpandoObject ie;


        public string Page
        {
            get { return captionInstance; }
            set { captionInstance = value; }
        }

        public string SerializedEditableSettings
        {
            get { return uriPosition; }
            set { uriPosition = value; }
        }

        public MetaUI.MetaSettings EditableSettings
        {
            get { return ib; }
            set { ib = value; }
        }

        public string SerializedWorkingStateData
        {
            get { return variableHeader; }
            set { variableHeader = value; }
        }


        public System.Dynamic.ExpandoObject WorkingStateData
        {
            get { return ic; }
            set { ic = value; }
        }


        public string SerializedRequestParams
        {
            get { return childUserData; }
            set { childUserData = value; }
        }


        public System.Dynamic.ExpandoObject RequestParams
        {
            get { return ie; }
            set { ie = value; }
        }

        public bool ForAlerts
        {
            // Page must be set before this is read, since Contains is called on it directly; for
            // example, "AlertTemplate.htm" gives true.
            get { return Page.Contains("AlertTemplate"); }
        }

        public void BeforeSerialize()
        {
            // A null live value becomes an empty string rather than JSON text, and
            // AfterDeserialize treats an empty string as absent.
            if (WorkingStateData != null)
                SerializedWorkingStateData = JsonConvert.SerializeObject(WorkingStateData, new ExpandoObjectConverter());
            else
                SerializedWorkingStateData = string.Empty;

            if (RequestParams != null)
                SerializedRequestParams = JsonConvert.SerializeObject(RequestParams, new ExpandoObjectConverter());
            else
                SerializedRequestParams = string.Empty;

            if (EditableSettings != null)
                SerializedEditableSettings = EditableSettings.Serialize(false);
            else
                SerializedEditableSettings = string.Empty;
        }

        public void AfterDeserialize()
        {
            // An empty string leaves WorkingStateData and RequestParams as they are. Settings
            // differ: their else branch below resets them to null.
            if (!string.IsNullOrEmpty(SerializedWorkingStateData))
                WorkingStateData = JsonConvert.DeserializeObject<ExpandoObject>(SerializedWorkingStateData, new ExpandoObjectConverter());

            if (!string.IsNullOrEmpty(SerializedRequestParams))
                RequestParams = JsonConvert.DeserializeObject<ExpandoObject>(SerializedRequestParams, new ExpandoObjectConverter());

            if (!string.IsNullOrEmpty(SerializedEditableSettings))
                EditableSettings = MetaUI.MetaSettings.Deserialize(SerializedEditableSettings);
            else
                EditableSettings = null;
        }
    }
}
