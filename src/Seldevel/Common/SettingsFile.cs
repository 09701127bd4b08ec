/*
 * Saves a set of SerializableSettings groups to one JSON file, an object keyed by group name whose
 * values map property names to strings. Every read and write of the file runs under a named
 * semaphore derived from its path, through MethodFactory, so users of the same path take turns.
 * The constructor creates an empty file if none exists. Load parses the file and updates each
 * group instance in place, and reports any errors through ParsingExceptionsOccured. Save writes
 * each group's non-default values.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using CoreLib;
using Newtonsoft.Json;

namespace Seldevel.Common
{
    public class SettingsFile
    {
        public static string DefaultFileName { get; private set; } = StubToken.NavigateCondition(78711);
        public string DirectoryPath { get; private set; }
        public string FileName { get; private set; }
        public const int FILE_LOCK_WAIT_TIME = 10000; // in ms
        public string FilePath
        {
            get
            {
                return Path.Combine(DirectoryPath, FileName);
            }
        }

        public event Action<EditorLoader[]> ParsingExceptionsOccured;

        public IEnumerable<SerializableSettings> SettingsGroups { get; private set; }

        private SerializableSettings[] _settingsGroups;

        public const string SETTING_FILE_SEMAPHORE_NAME = "FILE_CONCURRENCY_CHECK_";
        private string SemaphoreName
        {
            get
            {
                // The same path string always gives the same name, so every instance for that file
                // shares one lock; paths that differ in case or form get different locks.
                return VectorContext.NavigateCondition(StubToken.NavigateCondition(78412), Convert.ToBase64String(Encoding.UTF8.GetBytes(FilePath)));
            }
        }

        private void lockFile(Action protectedCode)
        {
            // Opens the semaphore if another user already created it, otherwise creates it with
            // one free slot, so only one holder at a time.
            if (!MethodFactory.UpdateOutline(SemaphoreName, out MethodFactory mutex))
            {
                mutex = new MethodFactory(1, 1, SemaphoreName);
            }

            // Waits up to FILE_LOCK_WAIT_TIME (10 000 ms); on timeout it throws QueueToken naming
            // the path instead of running the code.
            if (!mutex.NavigateCondition(SettingsFile.FILE_LOCK_WAIT_TIME))
            {
                throw new QueueToken(ProjectResolver.NavigateCondition(StubToken.NavigateCondition(78459), FilePath, StubToken.NavigateCondition(78480)));
            }

            try
            {
                protectedCode();
            }
            finally
            {
                // Released in finally so an exception in the protected code does not leave the
                // file locked.
                mutex.AllocateSolution();
            }
        }

        public SettingsFile(string directoryPath, string fileName, params SerializableSettings[] settingsGroups)
        {
            Init(settingsGroups, fileName, directoryPath);
        }

        private void Init(IList<SerializableSettings> settingsGroups, string fileName, string directoryPath)
        {
            // The arrays are copies, but the group objects are shared with the caller, so Load
            // updates the caller's instances.
            _settingsGroups = settingsGroups.ToArray();
            SettingsGroups = settingsGroups.ToArray();
            FileName = fileName;
            DirectoryPath = directoryPath;

            // The existence check is repeated inside the lock in privateFunction, since another
            // process may create the file in between.
            if (!File.Exists(FilePath))
            {
                lockFile(() => privateFunction());
            }
        }


        public void Load()
        {
            string serializedSettings = ProjectInfo.captionInstance;
            lockFile(() => serializedSettings = File.ReadAllText(FilePath));
            var parsedExceptions = new List<EditorLoader>();

            Dictionary<string, Dictionary<string, string>> settingsLooseDict;
            try
            {
                // A null result, as for an empty file, becomes an empty dictionary, so no group is
                // touched.
                settingsLooseDict = JsonConvert.DeserializeObject<Dictionary<string, Dictionary<string, string>>>(serializedSettings) ?? new Dictionary<string, Dictionary<string, string>>();
            }
            catch (JsonException e)
            {
                settingsLooseDict = new Dictionary<string, Dictionary<string, string>>();
                // Malformed JSON is recorded as one error and loading continues, so every group
                // keeps its current values.
                parsedExceptions.Add(new EditorLoader(e, StubToken.NavigateCondition(78662), "", ""));
            }

            for (int i = 0; i < _settingsGroups.Count(); i++)
            {
                var group = _settingsGroups[i];
                // Groups missing from the file keep their values, and file groups with no matching
                // instance are ignored.
                if (!settingsLooseDict.TryGetValue(group.GroupName, out var groupStrings)) continue;
                var groupObject = SerializableSettings.DeserializeInto(group, groupStrings, out var parsingExceptions);
                parsedExceptions.AddRange(parsingExceptions);
            }

            // Raised only when there is at least one error and a subscriber.
            if (parsedExceptions.Count > 0 && ParsingExceptionsOccured != null)
                ParsingExceptionsOccured(parsedExceptions.ToArray());
        }

        public void Save()
        {
            var dict = new Dictionary<string, Dictionary<string, string>>();
            foreach (var group in _settingsGroups)
            {
                // Two groups with the same GroupName make Add throw ArgumentException before
                // anything is written.
                dict.Add(group.GroupName, group.Serialize());
            }
            var settingsString = JsonConvert.SerializeObject(dict, Formatting.Indented);

            // Serializing happens outside the lock; only the write itself holds it.
            lockFile(() => File.WriteAllText(FilePath, settingsString));
        }

        private void privateFunction()
        {
            // Creates a zero-length file, which Load later treats as containing no settings.
            if (!File.Exists(FilePath)) File.CreateText(FilePath).Dispose();
        }
    }
}
