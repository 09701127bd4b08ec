using System.Text;
using System.IO;
using Newtonsoft.Json;

namespace MetaUI
{
	public static class ReferenceHelper
	{
		public const string REFERENCES_LOCATION = "MetaUI/References";
		public const string REFERENCES_EXTENSION = ".json";
		public const string TEMPLATES_LOCATION = "MetaUI/Templates";
		public const string TEMPLATES_EXTENSION = ".html";

	    public static TraitTree LoadTree(Stream stream)
		{
            // Disposing the reader also closes the passed stream.
            using (var reader = new StreamReader(stream, Encoding.UTF8))
                return LoadTree(reader.ReadToEnd());
        }

        public static TraitTree LoadTree(string content)
	    {
	        // Returns null for empty or "null" content.
	        return JsonConvert.DeserializeObject<TraitTree>(content);
        }

		public static void MergeReferences(TraitTree tree)
		{
			
			MergeBranch(tree, tree.Root);
		}

		/// <summary>
		/// Walks every descendant depth-first; null nodes and leaf nodes end the recursion.
		/// </summary>
		private static void MergeBranch(TraitTree tree, Trait meta)
		{
			if (meta?.Children == null)
				return;

		    foreach (var child in meta.Children)
		        MergeBranch(tree, child);
		}

	}
}
