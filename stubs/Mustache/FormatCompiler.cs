// Replaces mustache-sharp's FormatCompiler (Mustache namespace); templates are compiled by the served Handlebars.Net package.
using HandlebarsDotNet;

namespace Mustache
{
    /// <summary>
    /// Compiles a mustache template into a <see cref="Generator"/>.
    /// </summary>
    public sealed class FormatCompiler
    {
        /// <summary>
        /// When true, line breaks written in the template itself are dropped before compiling.
        /// </summary>
        public bool RemoveNewLines { get; set; }

        public Generator Compile(string format)
        {
            var text = format ?? string.Empty;
            if (RemoveNewLines)
                text = text.Replace("\r", string.Empty).Replace("\n", string.Empty);

            var generator = new Generator();
            // Every substituted value goes through the generator's encoder, which raises KeyFound
            // and writes the value unescaped, as mustache-sharp does.
            var handlebars = Handlebars.Create(new HandlebarsConfiguration { TextEncoder = generator.Encoder });
            generator.Template = handlebars.Compile(text);
            return generator;
        }
    }
}
