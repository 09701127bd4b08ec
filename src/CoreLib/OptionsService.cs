using System.Dynamic;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Remoting;

namespace CoreLib
{
    /// <summary>
    /// The screen service's answer: rendered HTML, the settings the page edits with their traits,
    /// and the page's working state; the object forms travel as their serialized strings.
    /// </summary>
    [ConstructClass(ConstructType.LocalOnly)]
    public class OptionsService : ScreenService.IScreenResponse
    {
        public string HTML { get; set; }

        public string SerializedTraits { get; set; }

        public string SerializedEditableSettings { get; set; }

        public string SerializedWorkingStateData { get; set; }

        public MetaUI.MetaSettings EditableSettings { get; set; }

        public ExpandoObject WorkingStateData { get; set; }

        public void BeforeSerialize()
        {
            if (WorkingStateData != null)
                SerializedWorkingStateData = JsonConvert.SerializeObject(WorkingStateData, new ExpandoObjectConverter());
            else
                SerializedWorkingStateData = string.Empty;

            if (EditableSettings != null)
                SerializedEditableSettings = EditableSettings.Serialize(false);
            else
                SerializedEditableSettings = string.Empty;
        }

        public void AfterDeserialize()
        {
            if (!string.IsNullOrEmpty(SerializedWorkingStateData))
                WorkingStateData = JsonConvert.DeserializeObject<ExpandoObject>(SerializedWorkingStateData, new ExpandoObjectConverter());

            if (!string.IsNullOrEmpty(SerializedEditableSettings))
                EditableSettings = MetaUI.MetaSettings.Deserialize(SerializedEditableSettings);
            else
                EditableSettings = null;
        }
    }
}
