/*
 * Holds one trace data set: the route configuration, time-ordered sample sets and comments. Two
 * properties report the earliest and latest sample timestamps. AllocateSolution empties the sample
 * sets and calls CloneFile on the routes.
 */
using System;
using System.Linq;
using Utils;

namespace CoreLib
{
    public class OptionsTable
    {
        public OptionsTable()
        {
            Routes = new ConfigType();
        }

        #region State properties

        public DateTime NavigateCondition
        {
            get
            {
                // The first timestamp is compared with a default DateTime that has been passed
                // through DirectoryEventArgs.NavigateCondition. If the two match, the property
                // reports DateTime.MaxValue instead.
                var res = SampleSets.SearchPane.FirstOrDefault();
                var empty = default(DateTime);
                DirectoryEventArgs.NavigateCondition(ref empty);
                if (res == empty)
                    res = DateTime.MaxValue;
                return res;
            }
        }

        public DateTime UpdateOutline
        {
            get
            {
                // With no samples this gives default(DateTime), unlike the earliest-sample
                // property.
                return SampleSets.SearchPane.LastOrDefault();
            }
        }

        #endregion

        ConfigType routes;
        public ConfigType Routes
        {
            get { return routes; }
            private set { routes = value; }
        }

        RegistryDictionary sampleSets = new RegistryDictionary();
        public RegistryDictionary SampleSets
        {
            get { return sampleSets; }
            private set { sampleSets = value; }
        }

        DialogSettings comments = new DialogSettings();
        public DialogSettings Comments
        {
            get { return comments; }
            private set { comments = value; }
        }

        public void AllocateSolution()
        {
            SampleSets.Clear();
            Routes.CloneFile();
        }
    }
}
