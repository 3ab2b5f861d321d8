using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Brametra.DataAccess.CSV
{
    /// <summary>
    /// csv writer that use dictionary containing the value of seq.
    /// </summary>
    internal class CsvDictWriter
    {
        #region Data member
        List<string> _fieldNames;

        FileStream _fs = null;
        StreamWriter _sw = null;

        int _seq = 0;
        #endregion

        #region 公開プロパティ
        public string FilePath { get; private set; }
        #endregion

        #region コンストラクタ
        public CsvDictWriter()
        {
        }
        #endregion

        #region 公開メソッド
        public void Open(string filePath, List<string> fieldNames)
        {
            // Every Open restarts numbering, so the first row of each file gets seq 1.
            _seq = 0;

            this.FilePath = filePath;

            this._fieldNames = fieldNames;

            // FileMode.Create truncates an existing file, and FileShare.None keeps other writers
            // and readers out until Close.
            _fs = File.Open(this.FilePath, FileMode.Create, FileAccess.Write, FileShare.None);
            _sw = new StreamWriter(_fs);

            // The header is written once per Open, with names escaped the same way as row values.
            this.WriteHeader();
        }

        public bool IsOpen()
        {
            return _sw != null;
        }

        public void WriteHeader()
        {
            _sw.WriteLine(string.Join(",", _fieldNames.Select(x => EscapeString(x))));
        }

        /// <summary>
        /// Quotes are doubled and the value wrapped, so a"b becomes "a""b". Commas and line breaks
        /// only need wrapping: x,y becomes "x,y". A null string throws here.
        /// </summary>
        private string EscapeString(string str)
        {
            if (str.Contains("\""))
            {
                str = str.Replace("\"", "\"\"");
                return "\"" + str + "\"";
            }
            else if (str.Contains(",") || str.Contains("\n") || str.Contains("\r"))
            {
                return "\"" + str + "\"";
            }
            else
            {
                return str;
            }
        }

        /// <summary>
        /// Writes values in the order of the field names given to Open. Missing keys and null
        /// values become empty cells, and keys not in the field list are dropped.
        /// </summary>
        public void WriteRow(Dictionary<string, object> rowDict)
        {
            // add seq
            rowDict["seq"] = ++_seq;

            List<string> rowStr = new List<string>();

            foreach (string key in _fieldNames)
            {
                if (rowDict.ContainsKey(key) && rowDict[key] != null)
                {
                    rowStr.Add(EscapeString(rowDict[key].ToString()));
                }
                else
                {
                    rowStr.Add("");
                }
            }

            _sw.WriteLine(string.Join(",", rowStr));
        }

        public void Close()
        {
            // After Dispose, calling Close throws ObjectDisposedException.
            this.CheckDisposed();

            if (_sw != null)
            {
                _sw.Close();
                _sw = null;
            }

            if (_fs != null)
            {
                _fs.Close();
                _fs = null;
            }

            // IsOpen reports false once the writer has been cleared above.
            FilePath = "";
        }
        #endregion

        #region 破棄処理
        bool disposed = false;

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The finalizer does not reach Close, so it never touches the stream objects.
        /// </summary>
        ~CsvDictWriter()
        {
            this.Dispose(false);
        }

        private void Dispose(bool disposing)
        {
            if (this.disposed)
                return;

            // マネージリソースを破棄するコードを記述する。
            if (disposing)
                this.Close();

            this.disposed = true;
        }

        protected void CheckDisposed()
        {
            if (this.disposed)
            {
                throw new ObjectDisposedException(this.GetType().ToString());
            }
        }
        #endregion
    }
}
