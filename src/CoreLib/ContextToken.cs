/*
 * Holds a named, described flag that starts enabled and reports real changes of that flag to
 * subscribers, passing itself so one handler can serve many tokens.
 */
using System;

namespace CoreLib
{
    public class ContextToken
    {
        private string name;
        private string description;
        bool enabled = true;
        public ContextToken(string name, string description)
        {
            this.Name = name;
            this.Description = description;
        }

        public string Name { get { return name; } private set { name = value; } }

        public string Description { get { return description; } private set { description = value; } }

        public bool NavigateCondition
        {
            get { return enabled; }
            set
            {
                // Only a real change notifies: setting true on a token that is already enabled
                // raises nothing, so listeners never see duplicate toggles.
                if (enabled != value)
                {
                    enabled = value;
                    UpdateOutline?.Invoke(this);
                }
            }
        }

        public event System.Action<ContextToken> UpdateOutline;
    }
}
