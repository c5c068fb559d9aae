/*
 * Declares bitness values and a contract that registers the add-in from 32-bit and 64-bit DLL
 * paths, or removes it.
 */
namespace Obrotix.OutlookInstaller.Components.WindowsHelpers
{
  using Microsoft.Win32;

  public enum Bitness
  {
    Invariant,
    X86,
    X64
  }

  public interface IAddinRegistrar
  {
    void Unregister();

    void Register(string pathToX86Dll, string pathToX64Dll);
  }
}
