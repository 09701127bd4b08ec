namespace Seldevel.Settings
{
	using System;

	/// <summary>
	/// A settings screen as sent between server and client: the trait layout, the settings tree
	/// (MetaSettings JSON) and the page template.
	/// </summary>
	public interface IMetaStuff
	{
		String Traits { get; set; }
		String Reference { get; set; }
		String Settings { get; set; }
		String Template { get; set; }
	}

	/// <summary>
	/// Reads a resource file (a trait reference or a template) by its path; a required file
	/// that cannot be read throws, an optional one gives null.
	/// </summary>
	public delegate string ReadResourceFileDelegate(string path, bool required);
}
