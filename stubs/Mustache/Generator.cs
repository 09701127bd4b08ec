// Replaces mustache-sharp's Generator (Mustache namespace); rendering is done by the served Handlebars.Net package.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using HandlebarsDotNet;

namespace Mustache
{
    /// <summary>
    /// A compiled template; Render fills it from the properties of a source object.
    /// </summary>
    public sealed class Generator
    {
        internal Generator()
        {
            Encoder = new KeyEncoder(this);
        }

        internal HandlebarsTemplate<object, object> Template { get; set; }

        internal ITextEncoder Encoder { get; }

        /// <summary>
        /// Raised for each value substituted into the template; a handler may replace the value.
        /// </summary>
        public event EventHandler<KeyFoundEventArgs> KeyFound;

        public string Render(object source)
        {
            return Template(source);
        }

        private string OnKeyFound(string value)
        {
            var handler = KeyFound;
            if (handler == null)
                return value;
            var args = new KeyFoundEventArgs(value);
            handler(this, args);
            return args.Substitute?.ToString() ?? string.Empty;
        }

        private sealed class KeyEncoder : ITextEncoder
        {
            private readonly Generator _owner;

            public KeyEncoder(Generator owner)
            {
                _owner = owner;
            }

            public void Encode(StringBuilder text, TextWriter target)
            {
                target.Write(_owner.OnKeyFound(text?.ToString()));
            }

            public void Encode(string text, TextWriter target)
            {
                target.Write(_owner.OnKeyFound(text));
            }

            public void Encode<T>(T text, TextWriter target) where T : IEnumerator<char>
            {
                var builder = new StringBuilder();
                while (text.MoveNext())
                    builder.Append(text.Current);
                target.Write(_owner.OnKeyFound(builder.ToString()));
            }
        }
    }
}
