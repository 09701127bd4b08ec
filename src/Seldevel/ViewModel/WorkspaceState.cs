/*
 * Stores a squad's layout as one indented JSON file in a workspace directory, named from the squad
 * GUID. Create builds the state from a squad and Save writes it. FindForSquad scans the directory
 * and returns the first file whose parsed GUID matches. Loading is lenient: FromJson swallows
 * per-member deserialization errors and can fall back to treating the whole text as the layout.
 */
using CoreLib;
using Seldevel.Persistence;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.IO;

namespace Seldevel.ViewModel
{
    public class WorkspaceState
    {
        public string SquadGuid { get; set; }
        public string SquadDescription { get; set; }
        public JObject Layout { get; set; }

        private static void DeserializationErrorHandler(object sender, Newtonsoft.Json.Serialization.ErrorEventArgs args)
        {
            // Marks every deserialization error as handled, so bad members are skipped instead of
            // failing the whole load.
            args.ErrorContext.Handled = true;
        }

        public static WorkspaceState FromJson(string json)
        {
            JsonSerializerSettings settings = new JsonSerializerSettings();
            settings.Error += DeserializationErrorHandler;

            WorkspaceState state = JsonConvert.DeserializeObject<WorkspaceState>(json, settings);

            if (state != null)
            {
                // When no Layout member was read, the whole JSON text is parsed as the layout; if
                // that parse fails, Layout stays null.
                if (state.Layout == null)
                {
                    try
                    {
                        state.Layout = JObject.Parse(json);
                    }
                    catch
                    {
                    }
                }
            }

            return state;
        }

        public string ToJson()
        {
            return JsonConvert.SerializeObject(this, Formatting.Indented);
        }

        public static WorkspaceState Create(ISquad squad, JObject layout)
        {
            return new WorkspaceState
            {
                SquadGuid = squad.Guid.ToString(),
                SquadDescription = squad.Description,
                Layout = layout
            };
        }

        public static WorkspaceState FindForSquad(ISquad squad, string workspaceDirectory, Action<Exception> exHandler)
        {
            // A missing directory or a null squad returns null without scanning.
            if (!Directory.Exists(workspaceDirectory) || squad == null)
            {
                return null;
            }

            string[] files = Directory.GetFiles(workspaceDirectory);

            for (int i = 0; i < files.Length; i++)
            {
                string filePath = files[i];

                try
                {
                    // A file that fails to read is passed to exHandler and the scan goes on. The
                    // first match in Directory.GetFiles order wins, and that order is not
                    // guaranteed.
                    var state = WorkspaceState.FromJson(File.ReadAllText(filePath));

                    if (state?.SquadGuid == squad.Guid.ToString())
                    {
                        return state;
                    }
                }
                catch (Exception ex)
                {
                    exHandler.Invoke(ex);
                }
            }

            // If there is no existing workspace for the squad, return null
            return null;
        }

        public void Save(string workspaceDirectory)
        {
            string json = this.ToJson();
            // The file name is the GUID joined with a token suffix, so saving again for the same
            // squad overwrites its earlier file.
            string filePath = Path.Combine(workspaceDirectory, VectorContext.NavigateCondition(this.SquadGuid, StubToken.NavigateCondition(4878)));

            // Creates the directory if needed before writing, and does nothing when it already
            // exists.
            DirectoryInfo info = Directory.CreateDirectory(workspaceDirectory);
            File.WriteAllText(filePath, json);
        }
    }
}
