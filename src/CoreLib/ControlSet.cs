using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;

namespace CoreLib
{
    /// <summary>
    /// The trial. Its record (install date, days run) is kept encrypted in every storage entry
    /// handed to PrintAddin; reading takes the earliest install date and the highest count found,
    /// so removing or replacing one entry neither resets nor extends the trial. Without any
    /// storage entry, or when stored data cannot be read back, the trial counts as expired.
    /// The trial ends TrialDays calendar days after the install date.
    /// </summary>
    public class ControlSet
    {
        /// <summary>
        /// Length of the trial in days. The code gives no length; this is the one chosen here.
        /// </summary>
        public const int TrialDays = 30;

        class TrialRecord
        {
            public DateTime InstallDate;
            public int DaysRun;
            public DateTime LastRunDay;
            public DateTime LastServiceCheck;
            public DateTime NextServiceCheck;
        }

        readonly List<BitmapManager> entries = new List<BitmapManager>();
        readonly object sync = new object();
        bool unreadable;

        /// <summary>
        /// Install date (UTC).
        /// </summary>
        public DateTime NavigateCondition { get; private set; }

        /// <summary>
        /// Number of distinct days the program ran in trial.
        /// </summary>
        public int ExtractTemplate { get; private set; }

        /// <summary>
        /// Trial expiration date (UTC).
        /// </summary>
        public DateTime UpdateOutline { get; private set; }

        /// <summary>
        /// Whole days left in the trial.
        /// </summary>
        public int CloneFile { get; private set; }

        /// <summary>
        /// The trial has expired.
        /// </summary>
        public bool RegisterPackage { get; private set; }

        /// <summary>
        /// Adds a storage entry for the trial record.
        /// </summary>
        public void PrintAddin(BitmapManager entry)
        {
            lock (sync)
            {
                if (entry != null && !entries.Contains(entry))
                    entries.Add(entry);
            }
        }

        /// <summary>
        /// Counts today's run and refreshes the trial properties.
        /// </summary>
        public void RegisterTextFile()
        {
            lock (sync)
            {
                DateTime now = DateTime.UtcNow;
                TrialRecord record = Read();
                if (record == null)
                {
                    // Nothing stored anywhere: the trial starts now.
                    record = new TrialRecord { InstallDate = now };
                }
                if (record.LastRunDay.Date != now.Date)
                {
                    record.DaysRun++;
                    record.LastRunDay = now.Date;
                }
                Write(record);
                Fill(record, now);
            }
        }

        /// <summary>
        /// Records the last and next licence-service check in the trial record.
        /// </summary>
        public void IncreaseTextFile(DateTime now, DateTime lastServiceCheck, DateTime nextServiceCheck)
        {
            lock (sync)
            {
                TrialRecord record = Read();
                if (record == null)
                    return;
                record.LastServiceCheck = lastServiceCheck;
                record.NextServiceCheck = nextServiceCheck;
                Write(record);
                Fill(record, now);
            }
        }

        void Fill(TrialRecord record, DateTime now)
        {
            NavigateCondition = record.InstallDate;
            ExtractTemplate = record.DaysRun;
            UpdateOutline = record.InstallDate.AddDays(TrialDays);
            double left = (UpdateOutline - now).TotalDays;
            CloneFile = left <= 0 ? 0 : (int)Math.Ceiling(left);
            RegisterPackage = entries.Count == 0 || unreadable || now >= UpdateOutline;
        }

        TrialRecord Read()
        {
            TrialRecord merged = null;
            unreadable = false;
            foreach (var entry in entries)
            {
                byte[] data;
                try
                {
                    data = entry.NavigateCondition();
                }
                catch (IOException)
                {
                    continue;
                }
                if (data == null || data.Length == 0)
                    continue;

                TrialRecord record = Decrypt(data, entry.EncryptionKey);
                if (record == null)
                {
                    unreadable = true;
                    continue;
                }
                if (merged == null)
                {
                    merged = record;
                    continue;
                }
                if (record.InstallDate < merged.InstallDate)
                    merged.InstallDate = record.InstallDate;
                if (record.DaysRun > merged.DaysRun)
                    merged.DaysRun = record.DaysRun;
                if (record.LastRunDay > merged.LastRunDay)
                    merged.LastRunDay = record.LastRunDay;
                if (record.LastServiceCheck > merged.LastServiceCheck)
                    merged.LastServiceCheck = record.LastServiceCheck;
                if (record.NextServiceCheck > merged.NextServiceCheck)
                    merged.NextServiceCheck = record.NextServiceCheck;
            }
            return merged;
        }

        void Write(TrialRecord record)
        {
            // Stored data that cannot be read back is left as it is, so the trial stays expired.
            if (unreadable)
                return;
            foreach (var entry in entries)
            {
                try
                {
                    entry.UpdateOutline(Encrypt(record, entry.EncryptionKey));
                }
                catch (IOException)
                {
                }
            }
        }

        static byte[] Key(string encryptionKey)
        {
            using (var sha = SHA256.Create())
            {
                return sha.ComputeHash(Encoding.UTF8.GetBytes(encryptionKey ?? string.Empty));
            }
        }

        static byte[] Encrypt(TrialRecord record, string encryptionKey)
        {
            byte[] plain = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(record));
            using (var aes = Aes.Create())
            {
                aes.Key = Key(encryptionKey);
                aes.GenerateIV();
                byte[] cipher = aes.EncryptCbc(plain, aes.IV);
                return aes.IV.Concat(cipher).ToArray();
            }
        }

        static TrialRecord Decrypt(byte[] data, string encryptionKey)
        {
            if (data.Length <= 16)
                return null;
            try
            {
                using (var aes = Aes.Create())
                {
                    aes.Key = Key(encryptionKey);
                    byte[] plain = aes.DecryptCbc(data.Skip(16).ToArray(), data.Take(16).ToArray());
                    return JsonConvert.DeserializeObject<TrialRecord>(Encoding.UTF8.GetString(plain));
                }
            }
            catch (Exception ex) when (ex is CryptographicException || ex is JsonException)
            {
                return null;
            }
        }
    }
}
