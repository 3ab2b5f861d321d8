using System;
using System.Collections.Generic;
using Brametra.DataAccess.Common;

namespace Brametra.DataAccess.CSV
{
    /// <summary>
    /// Identity depends only on Seq. The well-known name given to the base class is ignored by
    /// equality and hashing.
    /// </summary>
    internal class CsvFolderId : BrametraFolderId
    {
        public int Seq { get; private set; }

        public CsvFolderId(BrametraDataService dataService, int seq)
            : base(dataService)
        {
            this.Seq = seq;
        }

        public CsvFolderId(BrametraDataService dataService, BrametraWellKnownFolderName folderName, int seq)
            : base(dataService, folderName)
        {
            this.Seq = seq;
        }

        /// <summary>
        /// This overload always throws, so callers must supply a seq.
        /// </summary>
        public CsvFolderId(BrametraDataService dataService, BrametraWellKnownFolderName folderName)
            : base(dataService, folderName)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Equals()をオーバーライドする場合は、GetHashCode()もオーバーライドする
        ///   e.g. Dictionary<> などで、キーとして値を保持するために必要。Equalsがtrueなら、GetHashCodeは同じになるため。
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            CsvFolderId p = obj as CsvFolderId;
            if ((object)p == null)
            {
                return false;
            }

            return (this.Seq == p.Seq);
        }

        internal bool Equals(CsvFolderId p)
        {
            // If parameter is null return false:
            if ((object)p == null)
            {
                return false;
            }

            // Return true if the fields match:
            return (this.Seq == p.Seq);
        }

        /// <summary>
        /// The casts to object avoid calling this operator recursively during the null checks.
        /// </summary>
        public static bool operator ==(CsvFolderId a, CsvFolderId b)
        {
            // If both are null, or both are same instance, return true.
            if (System.Object.ReferenceEquals(a, b))
            {
                return true;
            }

            // If one is null, but not both, return false.
            if (((object)a == null) || ((object)b == null))
            {
                return false;
            }

            // Return true if the fields match:
            return a.Seq == b.Seq;
        }

        public static bool operator !=(CsvFolderId a, CsvFolderId b)
        {
            return !(a == b);
        }

        /// <summary>
        /// Matches Equals, which compares only Seq, so equal ids hash alike in dictionaries.
        /// </summary>
        public override int GetHashCode()
        {
            return (int)Seq.GetHashCode();
        }
    }
}
