/*
 * Configures log4net to write through a size-based rolling file appender on the root logger, and
 * hands out loggers named by type. Nothing reaches the file until Initialize has attached that
 * appender.
 */
using log4net;
using log4net.Appender;
using log4net.Core;
using log4net.Layout;
using log4net.Repository.Hierarchy;
using System;
using System.Diagnostics;
using System.Reflection;

namespace Obrotix.InstallerCore.Utils
{
    public static class LogProvider
    {
        private const string DefaultLoggingPattern = "%date{yyyyMMdd-HH:mm:ss.fff} %logger.%method %-5level: %message%newline";
        private const string MaximumFileSize = "10MB";
        private const int MaxSizeRollBackups = 10;

        public static ILog GetLog(Type type)
        {
            // The calling assembly selects the log4net repository, and the logger is named with
            // the type's full name.
            return LogManager.GetLogger(Assembly.GetCallingAssembly(), type.FullName);
        }

        public static void Initialize(string logFilePath, Level logLevel)
        {
            if (LogManager.GetRepository() is Hierarchy hierarchy)
            {
                var patternLayout = new PatternLayout { ConversionPattern = DefaultLoggingPattern };
                patternLayout.ActivateOptions();
                
                // Appends to one fixed file name and, once it reaches 10MB, rolls it into at most
                // 10 numbered backups.
                var rollingFileAppender = new RollingFileAppender
                {
                    AppendToFile = true,
                    File = logFilePath,
                    Layout = patternLayout,
                    MaxSizeRollBackups = MaxSizeRollBackups,
                    MaximumFileSize = MaximumFileSize,
                    RollingStyle = RollingFileAppender.RollingMode.Size,
                    StaticLogFileName = true
                };
                // Options take effect only after ActivateOptions, so it must follow the property
                // assignments; each call to Initialize adds one more appender to the root.
                rollingFileAppender.ActivateOptions();

                hierarchy.Root.AddAppender(rollingFileAppender);
                hierarchy.Root.Level = logLevel;
                hierarchy.Configured = true;
            }
            else
            {
                Trace.WriteLine("Unable to setup Logger");
            }
        }
    }
}
