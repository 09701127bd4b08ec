using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;

namespace CoreLib
{
    /// <summary>
    /// Keeps the stored licence state (IconService) as JSON in the data folder, and offers the
    /// trial's storage entries: one file in the data folder and one in each further folder given.
    /// Reset drops the licence state only; the trial entries are never removed here.
    /// </summary>
    public class LicenseStateStore : ISettingsStore
    {
        readonly string statePath;
        readonly List<BitmapManager> entries;

        public LicenseStateStore(string dataFolder, params string[] trialFolders)
        {
            Directory.CreateDirectory(dataFolder);
            statePath = Path.Combine(dataFolder, "license_state.json");
            entries = new[] { dataFolder }.Concat(trialFolders ?? new string[0])
                .Select(folder => (BitmapManager)new TrialFile(Path.Combine(folder, "trial.dat"), StubLoader.ProductInfo.AllocateSolution))
                .ToList();
        }

        public IEnumerable<BitmapManager> Entries => entries;

        public IconService Load()
        {
            if (!File.Exists(statePath))
                return null;
            return JsonConvert.DeserializeObject<IconService>(File.ReadAllText(statePath));
        }

        public void Save(IconService settings)
        {
            if (settings == null)
                return;
            string temp = statePath + ".tmp";
            File.WriteAllText(temp, JsonConvert.SerializeObject(settings, Formatting.Indented));
            File.Move(temp, statePath, true);
        }

        public void Reset()
        {
            if (File.Exists(statePath))
                File.Delete(statePath);
        }

        /// <summary>
        /// A trial storage entry kept in one file.
        /// </summary>
        class TrialFile : BitmapManager
        {
            readonly string path;

            public TrialFile(string path, string encryptionKey)
            {
                this.path = path;
                EncryptionKey = encryptionKey;
            }

            public string EncryptionKey { get; private set; }

            public byte[] NavigateCondition()
            {
                return File.Exists(path) ? File.ReadAllBytes(path) : null;
            }

            public void UpdateOutline(byte[] captionInstance)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.WriteAllBytes(path, captionInstance);
            }
        }
    }
}
