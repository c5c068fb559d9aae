using System;
using Obrotix.InstallerCore.Ui;

namespace Obrotix.InstallerCore.Exceptions
{
    public class FileAccessDeniedException : Exception
    {
        public FileAccessDeniedException(string path)
            : base(string.Format(InstallerTexts.NoWriteAccess, path))
        {
        }
    }

    public class ObrotixInstallerOutOfDateException : Exception
    {
        public ObrotixInstallerOutOfDateException()
            : base("The installer is out of date; the server holds a newer version.")
        {
        }
    }
}
