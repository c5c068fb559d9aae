/*
 * Restarts Windows after an installation that requires it, either after a Yes/No question to the
 * user or directly, unless the command line forbids restarting.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Windows.Forms;
using log4net;
using Obrotix.CommonUtils.Components.Languages.Translators;
using Obrotix.InstallerCore.Utils;

namespace Obrotix.CloudInstaller.Components
{
    public class RebootHandler : IRebootHandler
    {
        private static readonly ILog Log = LogProvider.GetLog(typeof(RebootHandler));
        private readonly ITranslator _translator;

        public RebootHandler(ITranslator translator)
        {
            this._translator = translator;
        }

        public void RequestAndExecuteReboot()
        {
            Log.Info("Reboot required, requesting permission");

            string rebootCaptionText = _translator.Translate(CloudInstallerTranslatable.RebootDialogCaption);
            var result = MessageBox.Show(_translator.Translate(CloudInstallerTranslatable.InstallSuccessRebootRequired),
                rebootCaptionText, MessageBoxButtons.YesNo, MessageBoxIcon.Question);
            // A No answer only logs and returns; the caller continues.
            if (result != DialogResult.Yes)
            {
                Log.Info("User denied reboot");
                return;
            }

            ExecuteReboot();
        }

        public void ExecuteReboot()
        {
            string[] commandLineArgs = Environment.GetCommandLineArgs();

            // Both switches must be present, so /silent alone still reboots. Contains compares the
            // arguments exactly and case-sensitively, unlike the case-insensitive checks in
            // Installer.
            if (commandLineArgs.Contains("/silent") && commandLineArgs.Contains("/norestart"))
            {
                //Reboot required but not allowed
                //-> do silently nothing because it was requested via command line arg
                return;
            }

            Log.Info("Reboot required, executing reboot");
            // The Windows shutdown tool with -r restarts the machine after the two seconds given
            // by -t; the process is started and not awaited.
            Process.Start("shutdown", "-r -t 2");
        }
    }
}
