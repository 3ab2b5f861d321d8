using System;
using Brametra.DataAccess.Common;

namespace Brametra.DataAccess.EDB
{
    /// <summary>
    /// Thin wrappers over the native database reader: every call's status code goes through
    /// _ProcessResult, so callers never see raw codes, only EdbException.
    /// </summary>
    internal static class EdbNative
    {
        /// <summary>
        /// Zero means success and returns silently; any other code becomes an EdbException that
        /// carries the code (EdbDataService.Open tests it for the corrupt primary index).
        /// </summary>
        private static void _ProcessResult(UInt32 result)
        {
            if (result == 0)
            {
                return;
            }

            throw new EdbException(result);
        }

        internal static void OpenEdbFile(string logFilePath, string filePath, out IntPtr edbFile)
        {
            _ProcessResult(EdbNativeInterop.OpenEdbFile(logFilePath, filePath, out edbFile));
        }

        /// <summary>
        /// The handle is an out parameter so the native side can write back the closed handle
        /// value.
        /// </summary>
        internal static void CloseEdbFile(out IntPtr edbFile)
        {
            _ProcessResult(EdbNativeInterop.CloseEdbFile(out edbFile));
        }

        internal static void FindMailboxes(IntPtr edbFile, out string[] mailboxes)
        {
            _ProcessResult(EdbNativeInterop.FindMailboxes(edbFile, out mailboxes));
        }

        /// <summary>
        /// Paging: pass the offset from the previous call's nextPageOffset while moreAvailable is
        /// true; totalCount reports the full match count, not the page size.
        /// </summary>
        internal static void FindFolders(IntPtr edbFile, string mailboxId, string parentFolderId, string searchFilter,
            int pageSize, int offset, out string[] folders, out bool moreAvailable,
            out int nextPageOffset, out int totalCount)
        {
            _ProcessResult(EdbNativeInterop.FindFolders(edbFile, mailboxId, parentFolderId, searchFilter, pageSize, offset, out folders, out moreAvailable, out nextPageOffset, out totalCount));
        }

        internal static void FindItems(IntPtr edbFile, string mailboxId, string parentFolderId, string searchFilter,
            BrametraBasePropertySet basePropertySet, string[] requiredProperties, int pageSize, int offset,
            out string[] items, out bool moreAvailable, out int nextPageOffset, out int totalCount)
        {
            _ProcessResult(EdbNativeInterop.FindItems(edbFile, mailboxId, parentFolderId, searchFilter, basePropertySet, requiredProperties, pageSize, offset, out items, out moreAvailable, out nextPageOffset, out totalCount));
        }

        internal static void GetItem(IntPtr edbFile, string mailboxId, string messageId, BrametraBasePropertySet basePropertySet, string[] requiredProperties, out string item)
        {
            _ProcessResult(EdbNativeInterop.GetItem(edbFile, mailboxId, messageId, basePropertySet, requiredProperties, out item));
        }

        internal static void LoadAttachmentContent(IntPtr edbFile, string mailboxId, string attachmentId, out string content)
        {
            _ProcessResult(EdbNativeInterop.LoadAttachmentContent(edbFile, mailboxId, attachmentId, out content));
        }
    }
}
