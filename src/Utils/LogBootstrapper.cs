/*
 * Configures the global Serilog logger from ConfigInjector settings and sends events to Seq. Each
 * event carries the machine, user, environment, assembly version, host application and host
 * version. AddinModule calls it during initialisation, before the container is built.
 */
using ConfigInjector;
using ConfigInjector.QuickAndDirty;
using OfficeAddin.Configuration;
using OfficeAddin.Models;
using Serilog;
using Serilog.Core;
using Serilog.Events;
using System;

namespace OfficeAddin.Utils
{
    public static class LogBootstrapper
    {
        public static void Bootstrap(string application, string applicationVersion)
        {
            var levelString = (string)DefaultSettingsReader.Get<LogLevel>();

            var environment = DefaultSettingsReader.Get<EnvironmentName>();
            var environmentType = DefaultSettingsReader.Get<EnvironmentType>();

            var seqUri = DefaultSettingsReader.Get<SeqUri>();
            var seqApiKey = DefaultSettingsReader.Get<SeqApiKey>();

            // The add-in assembly's version is logged as MergeDeployVersion.
            var mergeDeployVersion = typeof(AddinModule).Assembly.GetName().Version.ToString();

            // Attempt to find matching level
            if (!Enum.TryParse(levelString, true, out LogEventLevel level))
            {
                // LogLevel text that names no level, compared ignoring case, falls back to
                // Verbose. For example, "warning" gives Warning and "loud" gives Verbose.
                level = LogEventLevel.Verbose;
            }

            // The switch sets the logger's minimum level. The Seq sink's own minimum is Verbose,
            // so the switch alone decides what is sent.
            var levelSwitch = new LoggingLevelSwitch(level);

            // The Seq sink posts to seqUri with the API key and limits each event body to 262144
            // bytes (256 KiB).
            Log.Logger = new LoggerConfiguration()
                .MinimumLevel.ControlledBy(levelSwitch)
                .Enrich.WithMachineName()
                .Enrich.WithEnvironmentUserName()
                .Enrich.WithProperty(nameof(LogFields.ApplicationName), "HowNow.OfficeAddin")
                .Enrich.WithProperty(nameof(LogFields.EnvironmentName), environment)
                .Enrich.WithProperty(nameof(LogFields.EnvironmentType), environmentType)
                .Enrich.WithProperty(nameof(LogFields.MergeDeployVersion), mergeDeployVersion)
                .Enrich.WithProperty(nameof(LogFields.Application), application)
                .Enrich.WithProperty(nameof(LogFields.ApplicationVersion), applicationVersion)
                .WriteTo.Seq(serverUrl: seqUri.ToString(), 
                             apiKey: seqApiKey, 
                             restrictedToMinimumLevel: LogEventLevel.Verbose,
                             eventBodyLimitBytes: 262144,
                             controlLevelSwitch: null,
                             messageHandler: null)
                .CreateLogger();

            Log.Information("Hello world!");
        }
    }
}
