using System;
using System.Runtime.InteropServices;

using Brametra.DataAccess.Common;


namespace Brametra.DataAccess.PST
{
    /// <summary>
    /// P/Invoke declarations for the native personal storage file library. Folders, items and
    /// attachments are addressed by UInt32 node ids (nids). Every call returns a UInt32 status
    /// code, and out values are meaningful only when that status reports success.
    /// </summary>
    internal static class PstNativeInterop
    {
        #region Internal, class methods

        /// <summary>
        /// The handle written to pstFile must be released with ClosePstFile. logLevel is passed as
        /// a string rather than an enum.
        /// </summary>
        [DllImport(kDllName_, CharSet = kDefaultCharSet_, CallingConvention = kDefaultCallingConvention_)]
        internal static extern UInt32 CreatePstFile(string logFilePath, string logLevel, string filePath, string storageName,
                                                    out IntPtr pstFile);

        /// <summary>
        /// The readOnly flag and password are fixed when the file is opened and cannot be changed
        /// on an open handle.
        /// </summary>
        [DllImport(kDllName_, CharSet = kDefaultCharSet_, CallingConvention = kDefaultCallingConvention_)]
        internal static extern UInt32 OpenPstFile(string logFilePath, string logLevel, string filePath,
                                                   Boolean readOnly, string password,
                                                   out IntPtr pstFile);

        /// <summary>
        /// ClosePstFile takes the handle by out, so the native side can overwrite the caller's
        /// variable when it closes the file.
        /// </summary>
        [DllImport(kDllName_, CharSet = kDefaultCharSet_, CallingConvention = kDefaultCallingConvention_)]
        internal static extern UInt32 ClosePstFile(out IntPtr pstFile);

        [DllImport(kDllName_, CharSet = kDefaultCharSet_, CallingConvention = kDefaultCallingConvention_)]
        internal static extern UInt32 FlushPstFile(IntPtr pstFile);


        [DllImport(kDllName_, CharSet = kDefaultCharSet_, CallingConvention = kDefaultCallingConvention_)]
        internal static extern UInt32 SetLogFilePath(IntPtr pstFile, string logFilePath);

        /// <summary>
        /// This call takes no file handle, so it applies to the library as a whole rather than to
        /// one open file.
        /// </summary>
        [DllImport(kDllName_, CharSet = kDefaultCharSet_, CallingConvention = kDefaultCallingConvention_)]
        internal static extern UInt32 SetTempDir(string tempDir);

        [DllImport(kDllName_, CharSet = kDefaultCharSet_, CallingConvention = kDefaultCallingConvention_)]
        internal static extern UInt32 GetStorageName(IntPtr pstFile,
                                                     [MarshalAs(UnmanagedType.BStr)] out String storageName);

        /// <summary>
        /// Maps a well-known folder name to its nid in this file. Use CreateWellknownFolder for a
        /// folder that has to be created.
        /// </summary>
        [DllImport(kDllName_, CharSet = kDefaultCharSet_, CallingConvention = kDefaultCallingConvention_)]
        internal static extern UInt32 GetWellknownFolderNid(IntPtr pstFile, BrametraWellKnownFolderName wellknownFolderName,
                                                            out UInt32 wellknownFolderNid);


        /// <summary>
        /// Folder properties are passed as a SAFEARRAY of BSTR XML fragments. The call takes no
        /// parent nid, so the native side must find the parent from the XML.
        /// </summary>
        [DllImport(kDllName_, CharSet = kDefaultCharSet_, CallingConvention = kDefaultCallingConvention_)]
        internal static extern UInt32 CreateFolder(IntPtr pstFile,
                                                   [MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_BSTR)] string[] xmlProperties,
                                                   out UInt32 newFolderNid);

        [DllImport(kDllName_, CharSet = kDefaultCharSet_, CallingConvention = kDefaultCallingConvention_)]
        internal static extern UInt32 CreateWellknownFolder(IntPtr pstFile, BrametraWellKnownFolderName wellknownFolderName,
                                                            [MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_BSTR)] string[] xmlProperties,
                                                            out UInt32 newFolderNid);

        /// <summary>
        /// Source and destination may be different open files. The moved folder gets a new nid, and
        /// callers must use newFolderNid from then on.
        /// </summary>
        [DllImport(kDllName_, CharSet = kDefaultCharSet_, CallingConvention = kDefaultCallingConvention_)]
        internal static extern UInt32 MoveFolder(IntPtr srcPstFile, UInt32 folderNid,
                                                 IntPtr destPstFile, UInt32 destFolderNid,
                                                 out UInt32 newFolderNid);

        [DllImport(kDllName_, CharSet = kDefaultCharSet_, CallingConvention = kDefaultCallingConvention_)]
        internal static extern UInt32 DeleteFolder(IntPtr pstFile, UInt32 nid, BrametraDeleteMode deleteMode);

        /// <summary>
        /// Nids come back as a SAFEARRAY of VT_UI4, which matches UInt32. Paging follows the
        /// offset, nextPageOffset and moreAvailable contract.
        /// </summary>
        [DllImport(kDllName_, CharSet = kDefaultCharSet_, CallingConvention = kDefaultCallingConvention_)]
        internal static extern UInt32 FindFolders(IntPtr pstFile, UInt32 folderId,
                                                  string searchFilter, int pageSize, int offset,
                                                  [MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_UI4)] out UInt32[] foldersNids,
                                                  out Boolean moreAvailable, out int nextPageOffset, out int totalCount);

        [DllImport(kDllName_, CharSet = kDefaultCharSet_, CallingConvention = kDefaultCallingConvention_)]
        internal static extern UInt32 GetFolderProperties(IntPtr pstFile, UInt32 folderId, BrametraBasePropertySet basePropertySet,
                                                          [MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_BSTR)] string[] requiredProperties,
                                                          [MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_BSTR)] out String[] properties);


        [DllImport(kDllName_, CharSet = kDefaultCharSet_, CallingConvention = kDefaultCallingConvention_)]
        internal static extern UInt32 CreateItem(IntPtr pstFile,
                                                 [MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_BSTR)] string[] xmlProperties,
                                                 out UInt32 newItemNid);

        [DllImport(kDllName_, CharSet = kDefaultCharSet_, CallingConvention = kDefaultCallingConvention_)]
        internal static extern UInt32 DeleteItem(IntPtr pstFile, UInt32 nid, BrametraDeleteMode deleteMode);
        
        /// <summary>
        /// The nids array is marshalled as a plain C array with no length information, so count
        /// must not exceed nids.Length.
        /// </summary>
        [DllImport(kDllName_, CharSet = kDefaultCharSet_, CallingConvention = kDefaultCallingConvention_)]
        internal static extern UInt32 DeleteItems(IntPtr pstFile, UInt32[] nids, int count, BrametraDeleteMode deleteMode);

        /// <summary>
        /// length is the number of entries the native side reads from nids, so it must not exceed
        /// the array size.
        /// </summary>
        [DllImport(kDllName_, CharSet = kDefaultCharSet_, CallingConvention = kDefaultCallingConvention_)]
        internal static extern UInt32 MoveItemsToHistoricalItems(IntPtr pstFile, UInt32 folderId, UInt32[] nids, int length);

        /// <summary>
        /// This is declared public, unlike its siblings, but it is still reachable only inside the
        /// assembly because the class is internal. count bounds how many nids are read.
        /// </summary>
        [DllImport(kDllName_, CharSet = kDefaultCharSet_, CallingConvention = kDefaultCallingConvention_)]
        public static extern UInt32 DeleteDuplicatesFromHistoricalItemsFor(IntPtr pstFile, UInt32[] nids, int count);

        /// <summary>
        /// Copying leaves the original at itemNid. MoveItem below returns the new nid in the same
        /// way, and the old one must not be reused after a move.
        /// </summary>
        [DllImport(kDllName_, CharSet = kDefaultCharSet_, CallingConvention = kDefaultCallingConvention_)]
        internal static extern UInt32 CopyItem(IntPtr srcPstFile, UInt32 itemNid,
                                               IntPtr destPstFile, UInt32 destFolderNid,
                                               out UInt32 newItemNid);

        [DllImport(kDllName_, CharSet = kDefaultCharSet_, CallingConvention = kDefaultCallingConvention_)]
        internal static extern UInt32 MoveItem(IntPtr srcPstFile, UInt32 itemNid,
                                               IntPtr destPstFile, UInt32 destFolderNid,
                                               out UInt32 newItemNid);

        /// <summary>
        /// Item nids are paged with the same contract as FindFolders.
        /// </summary>
        [DllImport(kDllName_, CharSet = kDefaultCharSet_, CallingConvention = kDefaultCallingConvention_)]
        internal static extern UInt32 FindItems(IntPtr pstFile, UInt32 folderId,
                                                string searchFilter, int pageSize, int offset,
                                                [MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_UI4)] out UInt32[] itemsNids,
                                                out Boolean moreAvailable, out int nextPageOffset, out int totalCount);

        [DllImport(kDllName_, CharSet = kDefaultCharSet_, CallingConvention = kDefaultCallingConvention_)]
        internal static extern UInt32 GetItemProperties(IntPtr pstFile, UInt32 itemNid, BrametraBasePropertySet basePropertySet,
                                                        [MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_BSTR)] string[] requiredProperties,
                                                        [MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_BSTR)] out String[] properties);
        [DllImport(kDllName_, CharSet = kDefaultCharSet_, CallingConvention = kDefaultCallingConvention_)]
        internal static extern UInt32 GetItemSize(IntPtr pstFile, UInt32 itemNid, out UInt32 itemSize);


        [DllImport(kDllName_, CharSet = kDefaultCharSet_, CallingConvention = kDefaultCallingConvention_)]
        internal static extern UInt32 LoadAttachmentContent(IntPtr pstFile, UInt32 itemNid, UInt32 attachmentNid,
                                                            [MarshalAs(UnmanagedType.BStr)] out String content);

        [DllImport(kDllName_, CharSet = kDefaultCharSet_, CallingConvention = kDefaultCallingConvention_)]
        internal static extern UInt32 SaveAttachmentToFile(IntPtr pstFile, UInt32 itemNid, UInt32 attachmentNid,
                                                           string filePath);

        #endregion

        #region Private constants

        const string kDllName_ = "Brametra.DataAccess.PST.Native.dll";

        const CharSet kDefaultCharSet_ = CharSet.Unicode;

        const CallingConvention kDefaultCallingConvention_ = CallingConvention.StdCall;

        #endregion
    }
}
