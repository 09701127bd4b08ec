namespace Seldevel.Alerts;

using System;
using CoreLib;
using Controller;
using Newtonsoft.Json.Linq;
using Settings;

/// <summary>
/// An Alert Condition to check for and possibly take an action on when a specific condition occurs.
/// This abstract class must be inherited for each implemented alert. It contains the shared operation for
/// every alert type.
/// <para>
/// When derived classes are added to a project, the project must have an AlertType object added to the AlertConditionTypes 
/// dictionary.
/// The key must be a the name you wish to have associated with this alert type, so that the database object
/// can look up the constructor for conditions specified by the UI.
/// </para>
/// </summary>
public abstract class AlertCondition : SettingsBase
{
    #pragma warning disable SA1401
    /// <summary>
    /// The stored user data, such as lower and upper values used in certain alert types.
    /// This data does not change with context.
    /// </summary>
    protected string Data;
    #pragma warning restore SA1401

    // not saved to JSON
    [MetaUI.MetaSettingIgnore]
    public IPingServer PingServer { get; set; }

    // not saved to JSON, but set on dynamically
    [MetaUI.MetaSettingIgnore]
    public Alert Alert { get; set; }

    /// <summary>
    /// Identifier for this condition's type, distinct from the per-instance ConfigID.
    /// </summary>
    public abstract string TypeID { get; }

    /// <summary>
    /// The display name as it should appear in the UI for this alert type.
    /// </summary>
    public abstract string TypeName { get; }

    #region Properties

    /// <summary>
    /// The ID to load when performing actions, to apply the appropriate parameters. (must be unique for each alert
    /// instance)
    /// </summary>
    public int ConfigID { get; set; }

    /// <summary>
    /// This is the current collector that was checked. Generally, only a single collector is checked at once.
    /// In the odd future where a collection of collectors needs to be checked at once, this should contain
    /// the general context of the alert, and any extra contextual collectors should be added to a CollectorCollection
    /// object and assigned to an extra property in the UI so that they may be loaded correctly.
    /// </summary>
    public ViewInvoker Collector { get; private set; }

    /// <summary>
    /// This is the current host that was checked. Generally, only a single host is checked at once.
    /// In the odd future where a collection of hosts needs to be checked at once, this should contain
    /// the general context of the alert, and any extra contextual hosts should be added to a ReferenceContextList
    /// object and assigned to an extra property in the UI so that they may be loaded correctly.
    /// </summary>
    public ReferenceContext Host { get; private set; }

    /// <summary>
    /// Script engine supplied in Init; it stays null until Init is called.
    /// </summary>
    public Jint.Engine Engine { get; private set; }

    /// <summary>
    /// Set only by Start and Stop; it guards against starting twice or stopping when not started.
    /// </summary>
    public bool Started { get; private set; }

    /// <summary>
    /// Not serialised; it holds the latest evaluated state and is set from outside.
    /// </summary>
    [MetaUI.MetaSettingIgnore]
    public AlertEvaluationState CurrentConditionState { get; set; }

    #endregion Properties

    /// <summary>
    /// The name of this particular alert instance. Must be unique for each Alert
    /// </summary>
    public string Name { get; set; } = string.Empty;

    /// <summary>
    /// Must be set to match the method and class of the derived AlertCondition.
    /// </summary>
    public string ConditionType { get; set; } = string.Empty;

    /// <summary>
    /// Initializes this Alert Condition using the provided configuration parameters.
    /// Generally, this should be used when loading from settings.
    /// </summary>
    public void Init(
        Alert alert,
        AlertConditionConfig config,
        ViewInvoker collector,
        ReferenceContext host,
        IPingServer pingServer,
        Jint.Engine engine)
    {
        // Services and context are assigned before LoadFromConfig so overrides of it can use them.
        this.PingServer = pingServer;
        // alert info
        this.ConfigID = config.ID;
        // Name and type come from the config record itself, not from ConfigData, which
        // LoadFromConfig reads.
        this.Name = config.Name;
        this.ConditionType = config.ConditionType;
        // link alert and condition
        this.Alert = alert;
        // current collector info
        this.Collector = collector;
        this.Host = host;
        // Collector, Host and Engine have private setters, so Init is the only way to set them.
        this.Engine = engine;

        // load all the saved configuration.
        this.LoadFromConfig(config);
    } // End Init method

    /// <summary>
    /// Load from the saved configuration.
    /// </summary>
    /// <param name="config">The saved configuration.</param>
    protected virtual void LoadFromConfig(AlertConditionConfig config)
    {
    } // End method LoadFromConfig

    /// <summary>
    /// Starts this Alert Condition
    /// </summary>
    public void Start()
    {
        // Start and Stop must alternate; a second Start without Stop throws.
        if (this.Started)
            throw new Exception(StubToken.NavigateCondition(92583));

        // A condition cannot start without its parent Alert, so Init must be called with a
        // non-null alert first.
        if (this.Alert == null)
            throw new Exception(StubToken.NavigateCondition(92652));

        // The flag is set before PerformStart, so a failing start still needs Stop to reset it.
        this.Started = true;

        this.PerformStart();
    } // End method Start

    /// <summary>
    /// Stops this Alert Condition
    /// </summary>
    public void Stop()
    {
        // Stop without a prior Start throws.
        if (!this.Started)
            throw new Exception(StubToken.NavigateCondition(92753));

        this.Started = false;

        this.PerformStop();
    } // End method Stop

    /// <summary>
    /// Gets configuration data for this alert, so that it can be serialized to the database.
    /// </summary>
    public virtual AlertConditionConfig GetConfig()
    {
        // Members marked MetaSettingIgnore, such as PingServer and Alert, are left out of the
        // serialised data.
        var config = this.SerializeAsJObject();
        // A null Name is saved as an empty string. Unlike actions, conditions store no state
        // trigger.
        return new AlertConditionConfig
        {
            ID = this.ConfigID,
            Name = this.Name ?? string.Empty,
            ConditionType = this.ConditionType,
            ConfigData = config
        };
    } // End method GetConfig

    /// <summary>
    /// This virtual method should be implemented and, when triggered, checks if an alert condition 
    /// has occurred.
    /// </summary>
    public virtual void NewSample(float sample, DateTime timestamp)
    {
    } // End virtual method NewSample

    /// <summary>
    /// Called by Start after Started is set and after the Alert check has passed.
    /// </summary>
    protected abstract void PerformStart();

    /// <summary>
    /// Called by Stop after Started has been cleared.
    /// </summary>
    protected abstract void PerformStop();
} // End AlertCondition class

/// <summary>
/// This is a special exception that is thrown by Alert actions or conditions, in the case of a problem
/// that must be relayed through the Alerting System back to the UI, so that the user is better aware
/// of a scripting error or some other issues.
/// This exception will carry the text specified in this exception's Message property back to the UI.
/// </summary>
public class AlertException : Exception
{
    /// <summary>
    /// Initializes a new instance of the <see cref="AlertException"/> class.
    /// </summary>
    public AlertException()
    {
    } // End AlertException constructor

    /// <summary>
    /// Initializes a new instance of the <see cref="AlertException"/> class with a specified error message.
    /// </summary>
    /// <param name="message">The message that describes the error.</param>
    public AlertException(string message) : base(message)
    {
    } // End AlertException constructor

    /// <summary>
    /// Initializes a new instance of the <see cref="AlertException"/> class with a specified error message
    /// and a reference to the inner exception that is the cause of this exception.
    /// </summary>
    /// <param name="message">The error message that explains the reason for the exception.</param>
    /// <param name="inner">The exception that is the cause of the current exception.</param>
    public AlertException(string message, Exception inner)
        : base(message, inner)
    {
    } // End AlertException constructor
} // End AlertException class
