using System.Linq;
using System.Collections.Generic;

using Seldevel.Licensing;

namespace CoreLib
{
    using System;

    public static class OptionsInfo
    {
        public static readonly List<FunctionTable> Functions = new List<FunctionTable>();

        /// <summary>
        /// Raised after the custom functions were reloaded.
        /// </summary>
        public static event Action FunctionsReloaded;

        /// <summary>
        /// Creates addin instances for all supported addins in Seldevel.
        /// </summary>
        /// <param name="type">Grid type the addins are created for.</param>
        /// <param name="license">License level that decides which addins are available.</param>
        /// <param name="lineResolverVisible">Visibility of the line resolver addin.</param>
        /// <param name="statDefs">Optional statistical definitions.</param>
        /// <returns>New instances of addins - MUST be disposed by caller.</returns>
        public static MethodService CreateAddins(
            StreamList type,
            LicenseStatusMode license,
            bool lineResolverVisible = false,
            SolutionConverter statDefs = null)
        {
            // The order of this list sets the column order. Licence-dependent and custom columns
            // come after the built-in ones.
            List<BuilderToken> addinDefs = new List<BuilderToken>
            {
                new ViewEventArgs(type),
                new OutlineDictionary(),
                new ControlContext(),
                new ServerEventArgs(),
                new AddinFactory(),
                new LineResolver() { Visible = lineResolverVisible },
                new RegistryService(),
                new ActivitySite(),
                new OutlineLoader(),
                new ConnectionStream(),
                new ClientSet(),
            };

            // This built-in column needs the licence to equal Professional exactly.
            if (license == LicenseStatusMode.Professional)
            {
                addinDefs.Add(new DirectoryConverter());
            }

            addinDefs.Add(new ToolboxList());
            addinDefs.Add(new LineTable());

            MethodService retVal = new MethodService();

            if (Functions != null)
            {
                // Add extended addins
                if (license.HasFlag(LicenseStatusMode.Professional))
                {
                    addinDefs.AddRange(Functions);
                }
            }

            // EditorStack is added after any custom functions, so it is always the last column
            // before filtering.
            addinDefs.Add(new EditorStack());
            // A column is kept only if its GridType flags include the requested grid type.
            retVal.AddRange(addinDefs.Where(addin => addin.GridType.HasFlag(type)));

            if (statDefs != null)
            {
                retVal.StatDefs = statDefs;
            }

            return retVal;
        }

        /// <summary>
        /// Adds a custom function definition.
        /// </summary>
        /// <param name="function">Definition.</param>
        public static void AddFunction(FunctionTable function)
        {
            Functions.Add(function);
        }

        /// <summary>
        /// Clear all addin definitions.
        /// </summary>
        public static void ClearFunctions()
        {
            Functions.Clear();
        }

        /// <summary>
        /// The list is cleared before load runs, so load must add every function again. Subscribers
        /// are notified only after load returns.
        /// </summary>
        public static void Reload(Action load)
        {
            ClearFunctions();
            load.Invoke();
            FunctionsReloaded?.Invoke();
        }
    }
}
