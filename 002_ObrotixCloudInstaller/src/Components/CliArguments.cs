/*
 * Wraps Environment.GetCommandLineArgs behind ICliArguments so the command line is read through an
 * interface.
 */
using System;

namespace Obrotix.CloudInstaller.Components
{
    public class CliArguments : ICliArguments
    {
        #region ICliArguments Members

        public string[] GetCommandLineArgs()
        {
            return Environment.GetCommandLineArgs();
        }

        #endregion
    }
}
