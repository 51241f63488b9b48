/*
 * Counts the event log categories in a DLL or EXE by reading its message table resource. The
 * constructor loads the file as a data module and keeps the handle, MessageTableCount looks up
 * resource type 11 with name 1 for one language, and Dispose releases the handle. Calls should
 * follow that order, since a zero handle makes every count -1. The count is taken from the id
 * range of the table's first block, which the installer then registers as its category count.
 */
using System;
using System.Runtime.InteropServices;

namespace Win32Resources
{
    /// <summary>
    /// This class reproduces the Win32 API functions and headers
    /// dealing with resources. Apart from Load/FreeLibrary no 
    /// further explanation is given.
    /// </summary>
    internal class Win32Resource : IDisposable
    {
        protected IntPtr _hModule;
        /// <summary>
        /// Mirrors the Win32 message resource block: LowId to HighId is an inclusive range of
        /// message ids, and OffsetToEntries locates that block's entries from the start of the
        /// resource data.
        /// </summary>
        protected struct _MESSAGE_RESOURCE_BLOCK
        {
            public uint LowId;
            public uint HighId;
            public uint OffsetToEntries;
        }
        /// <summary>
        /// Blocks holds a single embedded block rather than an array, so a pointer to this struct
        /// covers the block count and the first block only.
        /// </summary>
        protected struct _MESSAGE_RESOURCE_DATA
        {
            public uint NumberOfBlocks;
            public _MESSAGE_RESOURCE_BLOCK Blocks;
        }

        [DllImport("kernel32.dll", SetLastError = true)]
        protected static extern IntPtr LoadLibraryEx(string lpFileName,
            IntPtr hFile, uint dwFlags);

        [DllImport("kernel32.dll", SetLastError = true)]
        protected static extern bool FreeLibrary(IntPtr hModule);

        [DllImport("kernel32.dll", SetLastError = true)]
        protected static extern IntPtr LoadResource(IntPtr hModule,
            IntPtr hResInfo);

        [DllImport("kernel32.dll", SetLastError = true)]
        protected unsafe static extern void* LockResource(IntPtr hResData);

        /// <summary>
        /// The type and name are passed as small integer ids cast to IntPtr, which the API reads as
        /// ids rather than string pointers.
        /// </summary>
        [DllImport("kernel32.dll", EntryPoint = "FindResourceExW", CharSet = CharSet.Unicode, SetLastError = true)]
        protected static extern IntPtr FindResourceEx(IntPtr hModule, 
            IntPtr lpType, IntPtr lpName, ushort wLanguage);

        /// <summary>
        /// This and the next import bind the same native function, so the resource type can be
        /// given either as a string or as a numeric id.
        /// </summary>
        [DllImport("kernel32.dll", EntryPoint = "EnumResourceNamesW", CharSet = CharSet.Unicode, SetLastError = true)]
        protected static extern bool EnumResourceNamesWithName(IntPtr hModule,
            string lpszType, EnumResNameDelegate lpEnumFunc, IntPtr lParam);

        [DllImport("kernel32.dll", EntryPoint = "EnumResourceNamesW", CharSet = CharSet.Unicode, SetLastError = true)]
        protected static extern bool EnumResourceNamesWithID(IntPtr hModule,
            uint lpszType, EnumResNameDelegate lpEnumFunc, IntPtr lParam);

        [DllImport("kernel32.dll", EntryPoint = "EnumResourceTypesW", CharSet = CharSet.Unicode, SetLastError = true)]
        protected static extern bool EnumResourceTypes(IntPtr hModule,
            EnumResTypeDelegate lpEnumFunc, IntPtr lParam);

        protected delegate bool EnumResNameDelegate(IntPtr hModule, 
            IntPtr lpszType, IntPtr lpszName, IntPtr lParam);
        protected delegate bool EnumResTypeDelegate(IntPtr hModule, 
            IntPtr lpszType, IntPtr lParam);

        const uint RT_CURSOR = 1;
        const uint RT_BITMAP = 2;
        const uint RT_ICON = 3;
        const uint RT_MENU = 4;
        const uint RT_DIALOG = 5;
        const uint RT_STRING = 6;
        const uint RT_FONTDIR = 7;
        const uint RT_FONT = 8;
        const uint RT_ACCELERATOR = 9;
        const uint RT_RCDATA = 10;
        const uint RT_MESSAGETABLE = 11;

        const uint LOAD_LIBRARY_AS_DATAFILE = 2;

        /// <summary>
        /// Follows the Win32 rule that a value of 0xFFFF or less is a numeric resource id and not a
        /// pointer to a name.
        /// </summary>
        private static bool IS_INTRESOURCE(IntPtr value)
        {
            return ((uint)value <= 0xFFFF);
        }

        private static uint GET_RESOURCE_ID(IntPtr value)
        {
            if (IS_INTRESOURCE(value))
                return (uint)value;
            else
                throw new NotSupportedException("value is not an ID!");
        }

        /// <summary>
        /// An id comes back as its decimal text, so type 11 prints as "11"; any other value is read
        /// as a null-terminated UTF-16 string.
        /// </summary>
        private static string GET_RESOURCE_NAME(IntPtr value)
        {
            if (IS_INTRESOURCE(value))
                return value.ToString();
            else
                return Marshal.PtrToStringUni(value);
        }

        /// <summary>
        /// Resource name 1 is the message table that mc.exe emits.
        /// </summary>
        protected static int MessageTableCount(IntPtr hModule, ushort language)
        {
            // Stays -1 when the resource is missing or cannot be loaded or locked, and the
            // installer's check treats that as an error.
            int tableCount = -1;
            IntPtr hMsgTableRes = FindResourceEx(hModule, (IntPtr)RT_MESSAGETABLE,
                (IntPtr)1, language);
            if (hMsgTableRes != IntPtr.Zero)
            {
                IntPtr hMsgData = LoadResource(hModule, hMsgTableRes);
                if (hMsgData != IntPtr.Zero)
                {
                    unsafe
                    {
                        // Only the first block is read; with several blocks the count covers only
                        // that block's id range.
                        _MESSAGE_RESOURCE_DATA* pMsgData =
                            (_MESSAGE_RESOURCE_DATA*)LockResource(hMsgData);
                        if (pMsgData != null)
                        {
                            // With LowId 1 and HighId 3, the result is 3 - 1 + 1 = 3 categories.
                            try
                            {
                                // structure is public, so..
                                tableCount = (int)(pMsgData->Blocks.HighId - pMsgData->Blocks.LowId) + 1;
                            }
                            catch (Exception)
                            { }
                        }
                    }
                }
            }
            return tableCount;
        }

        /// <summary>
        /// Enumeration callback matching EnumResNameDelegate; returning true makes the enumeration
        /// go on to the next resource.
        /// </summary>
        static bool EnumRes(IntPtr hModule, IntPtr lpszType,
            IntPtr lpszName, IntPtr lParam)
        {
            Console.WriteLine("Type: {0}", GET_RESOURCE_NAME(lpszType));
            Console.WriteLine("Name: {0}", GET_RESOURCE_NAME(lpszName));
            return true;
        }

        /// <summary>
        /// Type callback for EnumResourceTypes; it prints each type and returns true so that every
        /// type is listed.
        /// </summary>
        static bool EnumType(IntPtr hModule, IntPtr lpszType, 
            IntPtr lParam)
        {
            Console.WriteLine(@"Type: {0}", GET_RESOURCE_NAME(lpszType));
            return true;
        }

        /// <summary>
        /// A zero handle means LoadLibraryEx failed, and this returns the same -1 as a missing
        /// table.
        /// </summary>
        public int MessageTableCount(ushort language)
        {
            if (_hModule != IntPtr.Zero)
                return MessageTableCount(_hModule, language);
            else
                return -1;
        }

        /// <summary>
        /// A failed load leaves the handle zero instead of throwing, so the failure only shows up
        /// later as a count of -1.
        /// </summary>
        public Win32Resource(string filename)
        {
            // Loaded as a data file, so the module's code never runs and only its resources can be
            // read.
            _hModule = LoadLibraryEx(filename, IntPtr.Zero, LOAD_LIBRARY_AS_DATAFILE);
        }

        public void Dispose()
        {
            if (_hModule != IntPtr.Zero)
                FreeLibrary(_hModule);
            // Reset so that a second Dispose call does not free the module twice.
            _hModule = IntPtr.Zero;
        }
    }
}
