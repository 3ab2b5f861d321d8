using System;
using Brametra.DataAccess.Common;

namespace Brametra.DataAccess.PST
{
    /// <summary>
    /// Thin wrappers over the native component: every call's status code goes through
    /// _ProcessResult, so callers never see raw codes, only exceptions.
    /// </summary>
    internal static class PstNative
    {
        internal static void CreatePstFile(string logFilePath, string logLevel, string filePath, string storageName, out IntPtr pstFile)
        {
            _ProcessResult(PstNativeInterop.CreatePstFile(logFilePath, logLevel, filePath, storageName, out pstFile));
        }

        /// <summary>
        /// Zero means success and returns silently; any other code becomes an exception, narrowed
        /// to BrametraInvalidPSTException when the code marks a bad file, otherwise the general
        /// Win32 exception.
        /// </summary>
        private static void _ProcessResult(UInt32 result)
        {
            if (result == 0)
            {
                return;
            }

            // The general exception is built first only so IsInvalidPST can classify the code; it
            // is thrown just when that check fails.
            BrametraWin32Exception exception = new BrametraWin32Exception(result);

            if (exception.IsInvalidPST())
            {
                throw new BrametraInvalidPSTException(result);
            }

            throw exception;
        }

        internal static void OpenPstFile(string logFilePath, string logLevel, string filePath, bool readOnly, string password, out IntPtr pstFile)
        {
            _ProcessResult(PstNativeInterop.OpenPstFile(logFilePath, logLevel, filePath, readOnly, password, out pstFile));
        }

        /// <summary>
        /// The handle is an out parameter so the native side can write back the closed handle
        /// value.
        /// </summary>
        internal static void ClosePstFile(out IntPtr pstFile)
        {
            _ProcessResult(PstNativeInterop.ClosePstFile(out pstFile));
        }

        internal static void FlushPstFile(IntPtr pstFile)
        {
            _ProcessResult(PstNativeInterop.FlushPstFile(pstFile));
        }

        internal static void SetLogFilePath(IntPtr pstFile, string filePath)
        {
            _ProcessResult(PstNativeInterop.SetLogFilePath(pstFile, filePath));
        }

        internal static void SetTempDir(string tempDir)
        {
            _ProcessResult(PstNativeInterop.SetTempDir(tempDir));
        }

        internal static void GetStorageName(IntPtr pstFile, out string storageName)
        {
            _ProcessResult(PstNativeInterop.GetStorageName(pstFile, out storageName));
        }

        internal static void GetWellknownFolderNid(IntPtr pstFile, BrametraWellKnownFolderName wellknownFolderName, out UInt32 wellknownFolderNid)
        {
            _ProcessResult(PstNativeInterop.GetWellknownFolderNid(pstFile, wellknownFolderName, out wellknownFolderNid));
        }

        internal static void CreateFolder(IntPtr pstFile, string[] xmlProperties, out UInt32 newFolderNid)
        {
            _ProcessResult(PstNativeInterop.CreateFolder(pstFile, xmlProperties, out newFolderNid));
        }

        internal static void CreateWellknownFolder(IntPtr pstFile, BrametraWellKnownFolderName wellknownFolderName, string[] xmlProperties, out UInt32 newFolderNid)
        {
            _ProcessResult(PstNativeInterop.CreateWellknownFolder(pstFile, wellknownFolderName, xmlProperties, out newFolderNid));
        }

        internal static void MoveFolder(IntPtr srcPstFile, UInt32 folderNid, IntPtr destPstFile, UInt32 destFolderNid, out UInt32 newFolderNid)
        {
            _ProcessResult(PstNativeInterop.MoveFolder(srcPstFile, folderNid, destPstFile, destFolderNid, out newFolderNid));
        }

        internal static void DeleteFolder(IntPtr pstFile, UInt32 nid, BrametraDeleteMode deleteMode)
        {
            _ProcessResult(PstNativeInterop.DeleteFolder(pstFile, nid, deleteMode));
        }

        /// <summary>
        /// Paging: pass the offset from the previous call's nextPageOffset while moreAvailable is
        /// true; totalCount reports the full match count, not the page size.
        /// </summary>
        internal static void FindFolders(IntPtr pstFile, UInt32 folderId, string searchFilter,
            int pageSize, int offset, out UInt32[] foldersNids, out bool moreAvailable,
            out int nextPageOffset, out int totalCount)
        {
            _ProcessResult(PstNativeInterop.FindFolders(pstFile, folderId, searchFilter, pageSize, offset, out foldersNids, out moreAvailable, out nextPageOffset, out totalCount));
        }

        internal static void GetFolderProperties(IntPtr pstFile, UInt32 folderId, BrametraBasePropertySet basePropertySet, string[] requiredProperties, out string[] properties)
        {
            _ProcessResult(PstNativeInterop.GetFolderProperties(pstFile, folderId, basePropertySet, requiredProperties, out properties));
        }

        internal static void CreateItem(IntPtr pstFile, string[] xmlProperties, out UInt32 newItemNid)
        {
            _ProcessResult(PstNativeInterop.CreateItem(pstFile, xmlProperties, out newItemNid));
        }

        internal static void DeleteItem(IntPtr pstFile, UInt32 nid, BrametraDeleteMode deleteMode)
        {
            _ProcessResult(PstNativeInterop.DeleteItem(pstFile, nid, deleteMode));
        }

        /// <summary>
        /// The array length is passed separately for marshalling, so nids must not be null or the
        /// Length read throws before the native call.
        /// </summary>
        internal static void DeleteItems(IntPtr pstFile, UInt32[] nids, BrametraDeleteMode deleteMode)
        {
            _ProcessResult(PstNativeInterop.DeleteItems(pstFile, nids, nids.Length, deleteMode));
        }

        /// <summary>
        /// Same rule as DeleteItems: nids must be non-null because its Length is sent with it.
        /// </summary>
        public static void DeleteDuplicatesFromHistoricalItemsFor(IntPtr pstFile, UInt32[] nids)
        {
            _ProcessResult(PstNativeInterop.DeleteDuplicatesFromHistoricalItemsFor(pstFile, nids, nids.Length));
        }

        /// <summary>
        /// nids must be non-null; its Length is passed alongside the array.
        /// </summary>
        internal static void MoveItemsToHistoricalItems(IntPtr pstFile, UInt32 folderId, UInt32[] nids)
        {
            _ProcessResult(PstNativeInterop.MoveItemsToHistoricalItems(pstFile, folderId, nids, nids.Length));
        }

        internal static void CopyItem(IntPtr srcPstFile, UInt32 itemNid, IntPtr destPstFile, UInt32 destFolderNid, out UInt32 newItemNid)
        {
            _ProcessResult(PstNativeInterop.CopyItem(srcPstFile, itemNid, destPstFile, destFolderNid, out newItemNid));
        }

        internal static void MoveItem(IntPtr srcPstFile, UInt32 itemNid, IntPtr destPstFile, UInt32 destFolderNid, out UInt32 newItemNid)
        {
            _ProcessResult(PstNativeInterop.MoveItem(srcPstFile, itemNid, destPstFile, destFolderNid, out newItemNid));
        }

        internal static void FindItems(IntPtr pstFile, UInt32 folderId, string searchFilter, int pageSize, int offset, out UInt32[] itemsNids, out bool moreAvailable, out int nextPageOffset, out int totalCount)
        {
            _ProcessResult(PstNativeInterop.FindItems(pstFile, folderId, searchFilter, pageSize, offset, out itemsNids, out moreAvailable, out nextPageOffset, out totalCount));
        }

        internal static void GetItemProperties(IntPtr pstFile, UInt32 itemNid, BrametraBasePropertySet basePropertySet, string[] requiredProperties, out string[] properties)
        {
            _ProcessResult(PstNativeInterop.GetItemProperties(pstFile, itemNid, basePropertySet, requiredProperties, out properties));
        }

        /// <summary>
        /// retValue starts at 0 but is only returned when the native call succeeds; on failure
        /// _ProcessResult throws first.
        /// </summary>
        internal static UInt32 GetItemSize(IntPtr pstFile, UInt32 itemNid)
        {
            UInt32 retValue = 0;
            _ProcessResult(PstNativeInterop.GetItemSize(pstFile, itemNid, out retValue));

            return retValue;
        }

        internal static void LoadAttachmentContent(IntPtr pstFile, UInt32 itemNid, UInt32 attachmentNid, out string content)
        {
            _ProcessResult(PstNativeInterop.LoadAttachmentContent(pstFile, itemNid, attachmentNid, out content));
        }

        internal static void SaveAttachmentToFile(IntPtr pstFile, UInt32 itemNid, UInt32 attachmentNid, string filePath)
        {
            _ProcessResult(PstNativeInterop.SaveAttachmentToFile(pstFile, itemNid, attachmentNid, filePath));
        }
    }
}
