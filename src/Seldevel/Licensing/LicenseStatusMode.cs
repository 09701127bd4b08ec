namespace Seldevel.Licensing
{
    /// <summary>
    /// Licence mode. None is the default value: callers read it as "no mode given".
    /// </summary>
    public enum LicenseStatusMode
    {
        None = 0,
        Unknown,
        Free,
        Standard,
        Professional,
        LicenseExpired
    }
}
