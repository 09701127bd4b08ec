namespace Seldevel.Alerts;

using System;
using CoreLib;
using Common;
using Controller;
using Licensing;
using Model;
using Mustache;
using Settings;

/// <summary>
/// An Alert Action to take when a specific condition occurs.
/// This abstract class must be inherited for each implemented alert. It contains the shared operation for
/// every alert type.
/// <para>
/// When derived classes are added to a project, the project must have an AlertType object added to the AlertActionTypes
/// dictionary.
/// The key must be a the name you wish to have associated with this alert type, so that the database object
/// can look up the constructor for actions specified by the UI.
/// </para>
/// </summary>
public abstract class AlertAction : SettingsBase
{
    /// <summary>
    /// Display name for this instance; ToString falls back to the action type or the alert system's
    /// name for it when this is null or empty.
    /// </summary>
    public string Name { get; set; } = string.Empty;

    /// <summary>
    /// Chooses which condition state transition causes this action to run; copied from and saved
    /// back to the config.
    /// </summary>
    public ConditionStateTrigger StateTrigger { get; set; } = ConditionStateTrigger.WhenAlertConditionsStart;

    [MetaUI.MetaSettingIgnore]
    public IPingServer PingServer { get; set; }

    [MetaUI.MetaSettingIgnore]
    public IAlertSystem AlertSystem { get; set; }

    [MetaUI.MetaSettingIgnore]
    public ILicenseService LicenseService { get; set; }

    /// <summary>
    /// Raised through TriggerContextException so derived actions can report errors that arise
    /// outside a direct call, such as in a callback; nothing is raised when there are no
    /// subscribers.
    /// </summary>
    public event Action<Exception> ContextException;

    protected void TriggerContextException(Exception ex) => this.ContextException?.Invoke(ex);

    public string LastPerformResultDescription { get; protected set; }

    /// <summary>
    /// Set only by Start and Stop; it guards against starting twice or stopping when not started.
    /// </summary>
    public bool Started { get; private set; }

    public override string ToString()
    {
        // With no parent Alert, the raw ActionType is shown so AlertSystem is not used; with an
        // Alert, AlertSystem must be set when Name is null or empty.
        return this.Alert == null ? (!string.IsNullOrEmpty(this.Name) ? this.Name : this.ActionType) :
            !string.IsNullOrEmpty(this.Name) ? this.Name :
            this.AlertSystem.GetAlertActionName(this.ActionType);
    }

    /// <summary>
    /// Identifier for this action's type, distinct from the per-instance ConfigID.
    /// </summary>
    public abstract string TypeID { get; }

    /// <summary>
    /// The display name as it should appear in the UI for this alert type.
    /// </summary>

    public abstract string TypeName { get; }

    /// <summary>
    /// Runs the action once outside a real alert and returns a result text; TestAlert sets the
    /// context first.
    /// </summary>
    public abstract string PerformTestAlert();

    /// <summary>
    /// Called by Start after Started is already true, so an exception here leaves the action marked
    /// as started.
    /// </summary>
    protected abstract void PerformStart();

    /// <summary>
    /// Called by Stop after Started is already false, so an exception here leaves the action marked
    /// as stopped.
    /// </summary>
    protected abstract void PerformStop();

    /// <summary>
    /// This method should be implemented and, when triggered, executes a task,
    /// such as sending an email.
    /// It is triggered when the alert condition has been met.
    /// </summary>
    public abstract void PerformAction(AlertEvaluationState state, bool didChange, ITraceEventArgs traceEventArgs);

    // Alert Actions are executed by the alerting system that is also executed on the server.
    // This value determines whether the server or the Sentinel Host should execute this action.
    public virtual bool ClientSide { get; protected set; }

    #region Properties

    /// <summary>
    /// The ID to load when performing actions, to apply the appropriate parameters. (must be unique for each alert
    /// instance)
    /// </summary>
    public int ConfigID { get; set; }

    /// <summary>
    /// ActionType of this Alert
    /// </summary>
    public string ActionType { get; set; }

    /// <summary>
    /// Last contextual Collector that this Alert checked. To be used when performing an action.
    /// </summary>
    public ICollector Collector { get; set; }

    /// <summary>
    /// Last contextual Host that this Alert checked. To be used when performing an action.
    /// </summary>
    public IHost Host { get; set; }

    /// <summary>
    /// The parent alert which contains this collection of alerts.
    /// Actions which initiate pings (ie: Ping, Trace Route) should be aware that any Alert or Action specific configuration properties
    /// cannot be guaranteed to be unchanged at the time the result is available, as the Alert system is free to change the Alert/Action
    /// at any moment.
    /// </summary>
    [MetaUI.MetaSettingIgnore]
    public Alert Alert { get; set; }

    #endregion Properties

    /// <summary>
    /// Initializes this Alert Action using the provided configuration parameters.
    /// Generally, this should be used when loading from settings.
    /// </summary>
    public void Init(
        IPingServer pingServer,
        ILicenseService licenseService,
        IAlertSystem alertSystem,
        Alert alert,
        AlertActionConfig config,
        ViewInvoker collector,
        IHost host)
    {
        // Services are assigned before LoadFromConfig so overrides of it can use them.
        this.PingServer = pingServer;
        this.LicenseService = licenseService;
        this.AlertSystem = alertSystem;
        // alert info
        this.ConfigID = config.ID;
        // Name, type and trigger are taken from the config record itself, not from ConfigData,
        // which LoadFromConfig reads.
        this.Name = config.Name;
        this.ActionType = config.ActionType;
        this.StateTrigger = config.StateTrigger;
        // link alert and action
        this.Alert = alert;
        // current collector info
        this.Collector = collector;
        // Context fields are filled before LoadFromConfig runs, so derived loaders can see Alert,
        // Collector and Host.
        this.Host = host;

        // load all the saved configuration.
        this.LoadFromConfig(config);
    } // End Init method

    /// <summary>
    /// Overwrites the current Alert, Collector and Host context, so a later PerformAction sees the
    /// test context unless it is reset.
    /// </summary>
    public virtual string TestAlert(Alert alert, ICollector collector, IHost host)
    {
        this.Alert = alert;
        this.Collector = collector;
        this.Host = host;

        return this.PerformTestAlert();
    } // End TestAlert method

    /// <summary>
    /// Load from the saved configuration.
    /// </summary>
    /// <param name="config">The saved configuration.</param>
    protected virtual void LoadFromConfig(AlertActionConfig config)
    {
    } // End method LoadFromConfig

    /// <summary>
    /// Starts this Alert Action
    /// </summary>
    public void Start()
    {
        // Start and Stop must alternate; a second Start without Stop throws.
        if (this.Started)
            throw new Exception(StubToken.NavigateCondition(92299));

        // The flag is set before PerformStart, so a failing start still needs Stop to reset it.
        this.Started = true;

        this.PerformStart();
    } // End method Start

    /// <summary>
    /// Stops this Alert Action
    /// </summary>
    public void Stop()
    {
        // Stop without a prior Start throws.
        if (!this.Started)
            throw new Exception(StubToken.NavigateCondition(92374));

        this.Started = false;

        this.PerformStop();
    } // End method Stop

    /// <summary>
    /// Gets configuration data for this alert, so that it can be serialized to the database.
    /// </summary>
    public virtual AlertActionConfig GetConfig()
    {
        // Serialises the settings members; members marked MetaSettingIgnore, such as the services
        // and the Alert, are left out.
        var config = this.SerializeAsJObject();
        // A null Name is saved as an empty string so the stored record always has a name.
        return new AlertActionConfig
        {
            ID = this.ConfigID,
            Name = this.Name ?? string.Empty,
            ActionType = this.ActionType,
            ConfigData = config,
            StateTrigger = this.StateTrigger
        };
    } // End method GetConfig

    /// <summary>
    /// Normally, this action would only be executed when an Alert "triggers".
    /// The exception to this is an alert that runs when an Agent/Workflow updates.
    /// In that case, the alert will maintain previous state and compare it to current state, and react
    /// accordingly. This method can be called from any such implementing Action.
    /// </summary>
    /// <param name="state">The current state of the Agent, for performing the appropriate actions.</param>
    /// <param name="didChange">Did the state change since the last update?</param>
    /// <param name="traceEventArgs"></param>
    public virtual void StubPerformAction(
        AlertEvaluationState state,
        bool didChange,
        ITraceEventArgs traceEventArgs
        )
    {
    } // End virtual method StubPerformAction

    /// <summary>
    /// Returns an empty string when attachmentType matches none of the known kinds. Includes the
    /// current local time, so two calls rarely return the same name.
    /// </summary>
    protected static string GetAttachmentFilename(ICollector collector, string attachmentType)
    {
        // this filename is used as a unique identifier for this alert, to make it deletable later.

        var filename = "";
        // The first kind builds the name from host name and time alone; the other kinds put the
        // attachment type in front.
        if (ConditionDictionary.NavigateCondition(attachmentType, StubToken.NavigateCondition(6470)))
        {
            filename = PathSanitizer.Sanitize(
                collector.TargetHost.PreferredName + StubToken.NavigateCondition(752) + DateTime.Now.ToString(StubToken.NavigateCondition(92475)),
                StubToken.NavigateCondition(92514),
                false);
        }
        else if (ConditionDictionary.NavigateCondition(attachmentType, StubToken.NavigateCondition(92523)) || ConditionDictionary.NavigateCondition(attachmentType, StubToken.NavigateCondition(92534)) || ConditionDictionary.NavigateCondition(attachmentType, StubToken.NavigateCondition(92553)))
        {
            // Pieces are joined with the same separator token, then the whole name is passed
            // through the same helper as the first branch with a different second argument.
            filename = attachmentType + StubToken.NavigateCondition(752) + collector.TargetHost.PreferredName + StubToken.NavigateCondition(752) + DateTime.Now.ToString(StubToken.NavigateCondition(92475));
            filename = PathSanitizer.Sanitize(filename, StubToken.NavigateCondition(92574), false);
        }

        return filename;
    }

    /// <summary>
    /// Requires Collector to be set, because HubSentinelID is read without a null check; Alert may
    /// be null and then gives an empty name.
    /// </summary>
    protected AlertTemplateDataSource CreateDefaultTemplateDataSource()
    {
        return new AlertTemplateDataSource
        {
            AlertAction = this,
            AlertName = this.Alert?.Name ?? string.Empty,
            Collector = this.Collector,
            Host = this.Host,
            AgentName = this.Collector.HubSentinelID > 0 ? this.Collector.GetSentinelName() : StubToken.NavigateCondition(68488),
        };
    }

    /// <summary>
    /// A new FormatCompiler is made when none is given; one that is passed in has its
    /// RemoveNewLines setting changed by this call.
    /// </summary>
    public string RenderTemplate(string template, AlertTemplateDataSource dataSource = null, FormatCompiler formatCompiler = null, bool RemoveNewlines = false)
    {
        // The default data source needs Collector to be set; see CreateDefaultTemplateDataSource.
        dataSource ??= this.CreateDefaultTemplateDataSource();
        formatCompiler ??= new FormatCompiler();
        formatCompiler.RemoveNewLines = RemoveNewlines;

        var generator = formatCompiler.Compile(template);
        var result = generator.Render(dataSource);
        return result;
    }

    /// <summary>
    /// Like RenderTemplate, but each substituted value is cleaned for use in a path, with '-' as
    /// the replacement character.
    /// </summary>
    public string RenderTemplateFilePath(string template, AlertTemplateDataSource dataSource = null, FormatCompiler formatCompiler = null)
    {
        dataSource ??= this.CreateDefaultTemplateDataSource();
        formatCompiler ??= new FormatCompiler();

        var generator = formatCompiler.Compile(template);
        generator.KeyFound += (s, e) =>
        {
            // Appending "" turns a null substitute into an empty string before it is cleaned.
            e.Substitute = global::Utils.PluginServiceBitmapScope.UpdateOutline(e.Substitute + "", '-');
        };

        var result = generator.Render(dataSource);
        return result;
    }
} // End AlertAction class
