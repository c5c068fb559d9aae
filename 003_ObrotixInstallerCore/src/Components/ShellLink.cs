using System;
using System.IO;
using System.Text;
using Obrotix.InstallerCore.Utils;

namespace Obrotix.InstallerCore.Components
{
    /// <summary>
    /// Writes a Windows shortcut (.lnk) in the Shell Link binary file format: the header, a LinkInfo
    /// holding the local target path, the description and the arguments.
    /// </summary>
    public class ShellLink : IDisposable
    {
        private static readonly Guid LinkClsid = new Guid("00021401-0000-0000-C000-000000000046");
        private const uint HasLinkInfo = 0x02;
        private const uint HasName = 0x04;
        private const uint HasArguments = 0x20;
        private const uint IsUnicode = 0x80;
        private const int HeaderSize = 0x4C;
        private const int LinkInfoHeaderSize = 0x1C;
        private const int VolumeIdSize = 0x11;

        private IFileSystemHelper FileSystemHelper { get; }
        private string ShortcutPath { get; }
        private string TargetPath { get; }
        private string Description { get; }
        private string Arguments { get; }

        public ShellLink(IFileSystemHelper fileSystemHelper, string shortcutPath, string targetPath, string description, string arguments)
        {
            FileSystemHelper = fileSystemHelper;
            ShortcutPath = shortcutPath;
            TargetPath = targetPath;
            Description = description;
            Arguments = arguments;
        }

        public void Create()
        {
            FileSystemHelper.CreateDirectoryForFile(ShortcutPath);
            using var writer = new BinaryWriter(File.Create(ShortcutPath));

            var flags = HasLinkInfo | IsUnicode;
            if (!string.IsNullOrEmpty(Description))
                flags |= HasName;
            if (!string.IsNullOrEmpty(Arguments))
                flags |= HasArguments;

            WriteHeader(writer, flags);
            WriteLinkInfo(writer);
            WriteString(writer, Description);
            WriteString(writer, Arguments);
            writer.Write(0); // terminal block of the extra data
        }

        private static void WriteHeader(BinaryWriter writer, uint flags)
        {
            writer.Write(HeaderSize);
            writer.Write(LinkClsid.ToByteArray());
            writer.Write(flags);
            writer.Write(0x80); // FILE_ATTRIBUTE_NORMAL
            writer.Write(new byte[24]); // creation, access and write time: unknown
            writer.Write(0); // file size
            writer.Write(0); // icon index
            writer.Write(1); // SW_SHOWNORMAL
            writer.Write((ushort)0); // no hot key
            writer.Write(new byte[10]); // reserved
        }

        private void WriteLinkInfo(BinaryWriter writer)
        {
            var localBasePath = Encoding.Default.GetBytes(TargetPath + "\0");
            const int localBasePathOffset = LinkInfoHeaderSize + VolumeIdSize;
            var commonPathSuffixOffset = localBasePathOffset + localBasePath.Length;

            writer.Write(commonPathSuffixOffset + 1); // size, with the empty common path suffix
            writer.Write(LinkInfoHeaderSize);
            writer.Write(1); // VolumeIDAndLocalBasePath
            writer.Write(LinkInfoHeaderSize); // volume id offset
            writer.Write(localBasePathOffset);
            writer.Write(0); // no common network relative link
            writer.Write(commonPathSuffixOffset);

            writer.Write(VolumeIdSize);
            writer.Write(3); // DRIVE_FIXED
            writer.Write(0); // drive serial number
            writer.Write(0x10); // volume label offset
            writer.Write((byte)0); // empty volume label

            writer.Write(localBasePath);
            writer.Write((byte)0); // empty common path suffix
        }

        private static void WriteString(BinaryWriter writer, string value)
        {
            if (string.IsNullOrEmpty(value))
                return;

            writer.Write((ushort)value.Length);
            writer.Write(Encoding.Unicode.GetBytes(value));
        }

        /// <summary>
        /// The file is closed within Create, so nothing is held.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
