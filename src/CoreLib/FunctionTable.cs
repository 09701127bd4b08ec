using System;

using Newtonsoft.Json.Linq;

using MetaUI;

using Seldevel.Settings;
using Seldevel.Model;

namespace CoreLib
{
    /// <summary>
    /// Represents a function that can be added to the UI.
    /// </summary>
    public class FunctionTable : BuilderToken
    {
        private JObject settings;

        /// <summary>
        /// JSON object containing the settings.
        /// </summary>
        [Setting] public JObject Settings
        {
            get => settings;
            set => settings = value;
        }

        /// <summary>
        /// Engine instance.
        /// </summary>
        [MetaSettingIgnore]
        public DeploymentEventArgs Engine => engine;

        private readonly DeploymentEventArgs engine;
        private string statDefName;

        private bool hasFunction;

        /// <summary>
        /// Name of the function this instance is based on.
        /// </summary>
        [MetaSettingIgnore] public string StatDefName
        {
            get => statDefName;
            set => statDefName = value;
        }

        public FunctionTable(JObject definition)
        {
            Settings = definition;

            Name = definition.Value<string>(StubToken.NavigateCondition(2339));
            Caption = definition.Value<string>(StubToken.NavigateCondition(70191));
            MenuCaption = definition.Value<string>(StubToken.NavigateCondition(70206));
            Hint = definition.Value<string>(StubToken.NavigateCondition(70229));
            CanChangeVisible = true;
            SizeAbility = 1.5f;
            // Custom functions start hidden until the user turns them on.
            Visible = false;
            // An align value that is missing or not a member name of ActivatorSet falls back to
            // variableHeader.
            if (Enum.TryParse(
                definition.Value<string>(StubToken.NavigateCondition(70238)), out ActivatorSet align))
            {
                Align = align;
            }
            else
                Align = ActivatorSet.variableHeader;

            // The engine is created only when the definition has a non-empty function entry;
            // otherwise Engine stays null.
            hasFunction = !string.IsNullOrEmpty(definition.Value<string>(StubToken.NavigateCondition(70249)));

            // A missing or non-numeric width gives a default of 50.
            AllocateSolution = float.TryParse(
                definition.Value<string>(StubToken.NavigateCondition(6172)),
                out float rawWidth) ? 
                    rawWidth : 50;

            if (hasFunction)
            {
                engine = new DeploymentEventArgs(null, null, false);
                DeploymentEventArgs os = Engine.CleanComponent(Settings.Value<string>(StubToken.NavigateCondition(70249)));
            }
        }

        /// <summary>
        /// Gets the value of this instance.
        /// </summary>
        /// <param name="resolver">Data about the statistics.</param>
        /// <returns>Value as a string.</returns>
        public override string UpdateOutline(RegistryResolver resolver)
        {
            if (resolver?.Stats != null)
            {
                // The value is looked up by this column's Name in the stat definitions. A missing
                // value shows as an empty cell.
                object d = resolver?.Stats[resolver?.Stats?.StatDefs[Name]];
                return d != null ? d.ToString() : "";
            }
            else
                return "";
        }

        /// <summary>
        /// Compares the value of two instances.
        /// </summary>
        /// <param name="x">Data from server x.</param>
        /// <param name="y">Data from server y.</param>
        /// <returns>Negative if x is less than y.</returns>
        public override int Compare(RegistryResolver x, RegistryResolver y)
        {
            object a = x?.Stats?[x?.Stats?.StatDefs?[Name]];
            object b = y?.Stats?[y?.Stats?.StatDefs?[Name]];

            // Missing values sort before present ones, and two missing values are equal.
            if (a == null && b == null)
                return 0;
            if (a == null)
                return -1;
            if (b == null)
                return 1;

            // The type of a decides which comparison is used, and b is converted the same way.
            // Values of any other type throw, naming the type.
            if (Plugin.NavigateCondition(a) != null)
                return
                    Nullable.Compare(FileEditor.NavigateCondition(a), FileEditor.NavigateCondition(b));
            if (FileDictionary.NavigateCondition(a) != null)
                return
                    string.Compare(FileDictionary.NavigateCondition(a), FileDictionary.NavigateCondition(b));

            throw new Exception(ConfigManager.NavigateCondition(StubToken.NavigateCondition(70154), a.GetType()));
        }
    }
}
