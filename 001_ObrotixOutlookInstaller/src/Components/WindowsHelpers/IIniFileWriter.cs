/*
 * Contract for writing an INI file that holds the given server URL.
 */
namespace Obrotix.OutlookInstaller.Components.WindowsHelpers
{
  public interface IIniFileWriter
  {
    void WriteIniFile(string obrotixServerUrl);
  }
}
