namespace Seldevel.Alerts;

using System;
using Newtonsoft.Json.Linq;

/// <summary>
/// Container object for describing the requisite structure of an Alert Action Type that is Template Type Based.
/// </summary>
public class AlertActionType
{
    /// <summary>
    /// Registry entry for an action type; Constructor creates a new AlertAction instance of this
    /// type.
    /// </summary>
    public string ID;
    public string Name;
    public string Path;
    /// <summary>
    /// Package data kept with the type as a JSON object.
    /// </summary>
    public JObject Package;

    /// <summary>
    /// The constructor to call if an AlertAction with this type is needed.
    /// </summary>
    public Func<AlertAction> Constructor;

    /// <summary>
    /// Set this to the path of the javascript include with the html custom editor for this Template, if any.
    /// </summary>
    public string EditorIncludeFilename;

    /// <summary>
    /// Set this to the path of the javascript include with the metadata for this Template, if any.
    /// </summary>
    public string MetaIncludeFilename;

    /// <summary>
    /// Set this to the path of the javascript for client scripting this action type.
    /// </summary>
    public string ClientJSFilename;

    /// <summary>
    /// All fields start null and are filled in by whoever registers the type.
    /// </summary>
    public AlertActionType()
    {
    } // End constructor
} // End AlertActionType class
