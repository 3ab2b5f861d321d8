using System;
using System.Runtime.InteropServices;

using Brametra.DataAccess.Common;


namespace Brametra.DataAccess.EDB
{
    /// <summary>
    /// P/Invoke declarations for the native mailbox database reader. Every call returns a UInt32
    /// status code, and the real results come back through out parameters, so callers must check
    /// the status before using them.
    /// </summary>
    internal static class EdbNativeInterop
    {
        #region Public, class methods

        /// <summary>
        /// The handle written to the out parameter must later be passed to CloseEdbFile. Nothing
        /// here frees it automatically, so an unclosed handle leaks native state.
        /// </summary>
        [DllImport(kDllName_, CharSet = kDefaultCharSet_, CallingConvention = kDefaultCallingConvention_)]
        public static extern UInt32 OpenEdbFile(string logFilePath, string filePath, out IntPtr pstFile);

        /// <summary>
        /// The handle is taken by out rather than by value, so the native side can overwrite the
        /// caller's variable when it closes the file.
        /// </summary>
        [DllImport(kDllName_, CharSet = kDefaultCharSet_, CallingConvention = kDefaultCallingConvention_)]
        public static extern UInt32 CloseEdbFile(out IntPtr pstFile);

        [DllImport(kDllName_, CharSet = kDefaultCharSet_, CallingConvention = kDefaultCallingConvention_)]
        public static extern UInt32 SetLogFilePath(IntPtr pstFile, string logFilePath);

        /// <summary>
        /// Mailbox identifiers come back as a COM SAFEARRAY of BSTRs, which the marshaller copies
        /// into a managed string array.
        /// </summary>
        [DllImport(kDllName_, CharSet = kDefaultCharSet_, CallingConvention = kDefaultCallingConvention_)]
        public static extern UInt32 FindMailboxes(IntPtr edbFile,
                                                  [MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_BSTR)] out String[] mailboxes);

        /// <summary>
        /// This call is paged. Pass the returned nextPageOffset as the next offset while
        /// moreAvailable is true. totalCount describes the whole result set, not the current page.
        /// </summary>
        [DllImport(kDllName_, CharSet = kDefaultCharSet_, CallingConvention = kDefaultCallingConvention_)]
        public static extern UInt32 FindFolders(IntPtr edbFile, string mailboxId, string parentFolderId, string searchFilter,
                                                int pageSize, int offset,
                                                [MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_BSTR)] out string[] folders, out Boolean moreAvailable,
                                                out int nextPageOffset, out int totalCount);

        /// <summary>
        /// requiredProperties is sent as a SAFEARRAY of BSTRs alongside basePropertySet. Paging
        /// works the same way as FindFolders.
        /// </summary>
        [DllImport(kDllName_, CharSet = kDefaultCharSet_, CallingConvention = kDefaultCallingConvention_)]
        public static extern UInt32 FindItems(IntPtr edbFile, string mailboxId, string parentFolderId, string searchFilter,
                                              BrametraBasePropertySet basePropertySet,
                                              [MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_BSTR)] string[] requiredProperties, 
                                              int pageSize, int offset,
                                              [MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_BSTR)] out string[] items, out Boolean moreAvailable,
                                              out int nextPageOffset, out int totalCount);

        /// <summary>
        /// The item is returned as a single BSTR, which the marshaller turns into a managed string
        /// and frees.
        /// </summary>
        [DllImport(kDllName_, CharSet = kDefaultCharSet_, CallingConvention = kDefaultCallingConvention_)]
        public static extern UInt32 GetItem(IntPtr edbFile, string mailboxId, string messageId, BrametraBasePropertySet basePropertySet,
                                            [MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_BSTR)] string[] requiredProperties, 
                                            [MarshalAs(UnmanagedType.BStr)] out String item);

        [DllImport(kDllName_, CharSet = kDefaultCharSet_, CallingConvention = kDefaultCallingConvention_)]
        public static extern UInt32 LoadAttachmentContent(IntPtr edbFile, string mailboxId, string attachmentId,
                                                          [MarshalAs(UnmanagedType.BStr)] out String content);

        #endregion

        #region Private constants

        /// <summary>
        /// All three constants are shared by every declaration, so changing one changes the binding
        /// for the whole class.
        /// </summary>
        const string kDllName_ = "Brametra.DataAccess.EDB.Native.dll";

        /// <summary>
        /// Unicode marshals string parameters as UTF-16 wide strings, so the native exports must
        /// take wide-character arguments.
        /// </summary>
        const CharSet kDefaultCharSet_ = CharSet.Unicode;

        const CallingConvention kDefaultCallingConvention_ = CallingConvention.StdCall;

        #endregion
    }
}
