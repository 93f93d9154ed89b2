// Stands in for the ShellApi class of the ShellLib shell library: the STRRET structure through
// which IShellFolder.GetDisplayNameOf returns a name.
using System;
using System.Runtime.InteropServices;

namespace ShellLib
{
    public class ShellApi
    {
        /// <summary>
        /// The shell's STRRET: uType says which member of the union at offset 4 holds the name, a
        /// wide-string pointer (pOleStr), an offset into the item id (uOffset) or a 260-byte ANSI
        /// buffer (cStr). The buffer is the Size it adds, read with Marshal at offset 4.
        /// </summary>
        [StructLayout(LayoutKind.Explicit, Size = 264, CharSet = CharSet.Ansi)]
        public struct STRRET
        {
            [FieldOffset(0)]
            public UInt32 uType;
            [FieldOffset(4)]
            public IntPtr pOleStr;
            [FieldOffset(4)]
            public UInt32 uOffset;
        }
    }
}
