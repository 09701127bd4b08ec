namespace Seldevel.Settings
{
	/// <summary>
	/// Handlers told of changed client display or general settings; known only from the cast
	/// helpers DatabaseSite and OptionsQueue, which pass the settings object.
	/// </summary>
	public delegate void DisplaySettingsChangedHandler(DisplaySettings settings);

	public delegate void GeneralSettingsChangedHandler(GeneralSettings settings);
}
