namespace Seldevel.Alerts;

using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

/// <summary>
/// Container object for describing the requisite structure of an Alert Condition Type that is Template Type Based.
/// </summary>
public class AlertConditionType
{
    /// <summary>
    /// Registry entry for a condition type; Constructor creates a new AlertCondition instance of
    /// this type.
    /// </summary>
    public string ID;
    public string Name;
    public string Path;
    /// <summary>
    /// Package data kept with the type as a JSON object.
    /// </summary>
    public JObject Package;

    /// <summary>
    /// The constructor to call if an AlertCondition with this type is needed; it stays on the
    /// server, so the registered types can be listed to a client.
    /// </summary>
    [JsonIgnore]
    public Func<AlertCondition> Constructor;

    /// <summary>
    /// Set this to the path of the javascript include with the html custom editor for this Template, if any.
    /// </summary>
    public string EditorIncludeFilename;

    /// <summary>
    /// Set this to the path of the javascript include with the metadata for this Template, if any.
    /// </summary>
    public string MetaIncludeFilename;

    /// <summary>
    /// Set this to the path of the javascript for client scripting this condition type.
    /// </summary>
    public string ClientJSFilename;

    /// <summary>
    /// All fields start null and are filled in by whoever registers the type.
    /// </summary>
    public AlertConditionType()
    {
    } // End constructor
} // End AlertConditionType class
