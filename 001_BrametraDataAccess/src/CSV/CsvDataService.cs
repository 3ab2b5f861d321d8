using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Brametra.DataAccess.Common;


namespace Brametra.DataAccess.CSV
{
    /// <summary>
    /// Представляет доступ к данным почтовых ящиков через CSV интерфейс (файл).
    /// Применяется только для записи данных.
    /// </summary>
    internal class CsvDataService : BrametraDataService
    {
        /// <summary>
        /// Read only through the config-typed view of the settings; the base class also keeps the
        /// same object, reached here as Config.
        /// </summary>
        private CsvConfig _csvConfig;
        private bool _stop = false;
        
        protected IBrametraItemToStringConverter _itemConverter = null;

        #region Properties

        public override long TotalBytesReceived
        {
            get { throw new System.NotImplementedException(); }
            protected set { throw new System.NotImplementedException(); }
        }

        /// <summary>
        /// Возвращает признак, указывающий, является ли используемая служба
        /// службой in-cloud - то есть, находится ли она внутри провайдера.
        /// Для CSV в любом случае возвращается False.
        /// </summary>
        public override bool IsCloudEndpoint
        {
            get { return false; }
        }

        #endregion Properties

        /// <summary>
        /// Конструктор. Сохраняет заданные настройки.
        /// </summary>
        /// <param name="config">Настройки</param>
        internal CsvDataService(CsvConfig config) : base(config)
        {
            _csvConfig = config;
        }
        
        /// <summary>
        /// На входе - системное имя известной папки.
        /// На выходе - объект-идентификатор для CSV.
        /// </summary>
        /// <param name="folderName"></param>
        /// <returns></returns>
        internal override BrametraFolderId NewBrametraFolderId(BrametraWellKnownFolderName folderName)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Для CSV коннект технически не нужен. Только настройки.
        /// </summary>
        /// <returns></returns>
        public override bool Connect()
        {
            throw new NotImplementedException();
        }

        #region Connections
        /// <summary>
        /// Column order of every CSV row. SaveItem keys its dictionary by these exact names, so
        /// renaming a column here without renaming it there leaves that column empty.
        /// </summary>
        private List<string> _csvFieldNames = new List<string>
        {
            "seq",
            "from_full",
            "from_email",
            "to_full",
            "to_email",
            "cc_full",
            "cc_email",
            "subject",
            "date_sent",
            "date_received",
            "size",
            "attachments_num",
            "attachments_size",
            "location",
            "message_type",
            "unique_id"
        };

        /// <summary>
        /// All maps below are keyed by BrametraFolderId, so lookups depend on its Equals and
        /// GetHashCode: a CsvFolderId rebuilt from the same well-known name and sequence number
        /// must hit the same entry.
        /// </summary>
        Dictionary<BrametraFolderId, BrametraFolder> _folderMap = new Dictionary<BrametraFolderId, BrametraFolder>();
        /// <summary>
        /// Holds the full " - " joined display path of each created folder; SaveItem writes it to
        /// the location column.
        /// </summary>
        Dictionary<BrametraFolderId, string> _folderToLocationMap = new Dictionary<BrametraFolderId, string>();

        /// <summary>
        /// Parent id to the folders created under it, in creation order. It is filled only by
        /// CreateFolder and read back by FindFolders, so only folders made in this session can be
        /// found.
        /// </summary>
        Dictionary<BrametraFolderId, List<BrametraFolder>> _subfolderCache = new Dictionary<BrametraFolderId, List<BrametraFolder>>();

        /// <summary>
        /// Folder id to the items written into it, filled only by SaveItem and cleared by Open.
        /// </summary>
        Dictionary<BrametraFolderId, List<BrametraItem>> _itemCache = new Dictionary<BrametraFolderId, List<BrametraItem>>();

        /// <summary>
        /// Счётчик для присвоения порядковых номеров папкам, при сохранении.
        /// </summary>
        int _nextFolderSequenceNumber = 1;

        /// <summary>
        /// Словарь преобразования порядковых номеров папок в папкам Exchange.
        /// </summary>
        Dictionary<int, BrametraWellKnownFolderName> _seqToWellknownName = new Dictionary<int, BrametraWellKnownFolderName>();

        /// <summary>
        /// Словарь преобразования папок Exchange в порядковые номера папок.
        /// </summary>
        Dictionary<BrametraWellKnownFolderName, int> _wellknownNameToSeq = new Dictionary<BrametraWellKnownFolderName, int>();

        /// <summary>
        /// A null writer means closed: IsOpen tests only this field, and Close sets it to null.
        /// </summary>
        CsvDictWriter _csvDictWriter = new CsvDictWriter();
        #endregion Connections

        #region Start&Stop

        /// <summary>
        /// Открывает поток записи в CSV файл.
        /// </summary>
        public override bool Open()
        {
            // A fresh Open always clears the stop flag, even when the same file stays open.
            _stop = false;
            
            // Reopening the same path returns early and keeps the writer, the folder numbering and
            // both caches. A different path closes the old writer and reuses the object for the
            // new file.
            if (IsOpen())
            {
                if(_csvDictWriter.FilePath == _csvConfig.FilePath)
                    return true;
                _csvDictWriter.Close();
            }
            else
                _csvDictWriter = new CsvDictWriter();

            // Without ClearDestination an existing file is left alone; whether the writer then
            // appends or overwrites depends on CsvDictWriter.Open.
            if (_csvConfig.ClearDestination)
            {
                if (File.Exists(_csvConfig.FilePath))
                    File.Delete(_csvConfig.FilePath);
            }

            // Creates any missing directories on the path, so the description file and the CSV can
            // be written to a new folder.
            var directoryName = Path.GetDirectoryName(_csvConfig.FilePath);
            if (!string.IsNullOrEmpty(directoryName))
                Directory.CreateDirectory(directoryName);

            // записываем описание файла
            File.WriteAllText(_csvConfig.FilePath.Replace("-items.csv", "-description.txt"), $"{_csvConfig.Username}");
            
            _csvDictWriter.Open(_csvConfig.FilePath, _csvFieldNames);

            // Both maps are cleared before the root is added, because SaveSequenceNumberFor uses
            // Dictionary.Add and would throw on a second Open.
            _seqToWellknownName.Clear();
            _wellknownNameToSeq.Clear();
            // The message root always takes sequence 0 and created folders count up from 1, so no
            // created folder can collide with it.
            SaveSequenceNumberFor(BrametraWellKnownFolderName.MsgFolderRoot, 0);
            _nextFolderSequenceNumber = 1;

            _subfolderCache.Clear();
            _itemCache.Clear();

            return true;
        }


        /// <summary>
        /// Проверяет, открыт ли поток данных.
        /// </summary>
        /// <returns></returns>
        internal override bool IsOpen()
        {
            return _csvDictWriter != null;
        }

        /// <summary>
        /// Закрывает поток записи в CSV файл.
        /// </summary>
        public override void Close()
        {
            if (_csvDictWriter != null)
            {
                _csvDictWriter.Close();
                _csvDictWriter = null;
            }
        }


        public override void Stop()
        {
            // Останавливать нам нечего
            _stop = true;
        }

        #endregion Start&Stop

        #region Public Methoda
        /// <summary>
        /// Выбирает "почтовый ящик" для дальнейших операций.
        /// Открывает и захватывает соединение с ним.
        /// </summary>
        /// <param name="mailbox"></param>
        internal override void SelectMailbox(BrametraMailbox mailbox)
        {
            throw new NotImplementedException();
        }


        /// <summary>
        /// Открывает почтовый ящик для дальнейшей работы (основной или указанный в настройках)
        /// и возвращает ссылку на него.
        /// </summary>
        /// <returns></returns>
        public override BrametraMailbox OpenMailbox()
        {
            // There is always exactly one mailbox, the CSV file itself, so index 0 cannot be out
            // of range.
            return FindMailboxes().Mailboxes[0];
        }


        /// <summary>
        /// Выполняет поиск почтовых ящиков в целевой директории
        /// </summary>
        /// <param name="names"></param>
        /// <returns></returns>
        public override BrametraFindMailboxesResults FindMailboxes(IEnumerable<UserMailbox> names = null)
        {
            // A single-entry result with no further pages: TotalCount 1, MoreAvailable false.
            return new BrametraFindMailboxesResults
            {
                TotalCount = 1,
                NextPageOffset = 1,
                MoreAvailable = false,
                Mailboxes = { new CsvMailbox(this, _csvConfig.FilePath) }
            };
        }


        /// <summary>
        /// Выполняет поиск подпапки на корневом уровне
        /// в открытом почтовом ящике.
        /// </summary>
        /// <param name="parentFolderId">Параметры поиска - где искать</param>
        /// <param name="searchFilter">Параметры поиска - что искать</param>
        /// <param name="view">Параметры поиска - в каком виде вернуть</param>
        /// <returns></returns>
        public override BrametraFindFoldersResults FindFolders(BrametraFolderId parentFolderId, BrametraSearchFilter searchFilter, BrametraFolderView view)
        {
            var findFoldersResults = new BrametraFindFoldersResults();
            
            // A search by well-known name goes through the sequence map and rebuilds the id. It
            // ignores parentFolderId, so the folder is found wherever it was created.
            if (searchFilter is BrametraSearchFilter.IsEqualTo equalTo && 
                equalTo.PropertyDefinition == BrametraFolderSchema.WellKnownFolderName)
            {
                var folderName = (BrametraWellKnownFolderName)equalTo.Value;
                // This object is filled in and then never returned; the result comes from
                // findFoldersResults.
                var newResult = new BrametraFindFoldersResults();
                newResult.MoreAvailable = false;
                newResult.NextPageOffset = 1;

                // A well-known name that was never created, or was cleared by Open, gives an empty
                // result rather than an error.
                if (_wellknownNameToSeq.ContainsKey(folderName))
                {
                    var folderId = new CsvFolderId(this, folderName, _wellknownNameToSeq[folderName]);
                    findFoldersResults.Folders.Add(_folderMap[folderId]);
                }
            }
            else
            {
                // Any other filter is applied to this session's direct children of the parent
                // only; IsFilterPassed understands only equality on DisplayName.
                foreach(var folder in FindFolders(parentFolderId, view))
                {
                    if (IsFilterPassed(searchFilter, (CsvFolder) folder))
                        findFoldersResults.Folders.Add(folder);
                }
            }

            findFoldersResults.TotalCount = findFoldersResults.Folders.Count;
            return findFoldersResults;
        }

        /// <summary>
        /// Case-insensitive match on the display name; any other filter throws. A null DisplayName
        /// or filter value throws from ToUpper.
        /// </summary>
        private bool IsFilterPassed(BrametraSearchFilter searchFilter, CsvFolder folder)
        {
            if (searchFilter is BrametraSearchFilter.IsEqualTo equalTo &&
                equalTo.PropertyDefinition == BrametraFolderSchema.DisplayName)
            {
                // ToUpper uses the current culture, so the result can differ between locales for
                // some letters.
                return folder.DisplayName.ToUpper() == ((string)equalTo.Value).ToUpper();
            }

            throw new NotImplementedException("CsvDataService::IsFilterPassed");
        }


        /// <summary>
        /// Записывает информацию о порядковом номере известной папки
        /// для дальнейшего использования при создании новой папки.
        /// Если известная папка или порядковый номер уже записаны,
        /// то будет вызвана ошибка ArgumentException.
        /// </summary>
        /// <param name="wellKnownFolderName">Известная папка</param>
        /// <param name="seq">Порядковый номер папки в директории.</param>
        void SaveSequenceNumberFor(BrametraWellKnownFolderName wellKnownFolderName, int seq)
        {
            // Both directions use Add, so a repeated name or number throws ArgumentException,
            // possibly after the first map has already been updated.
            _seqToWellknownName.Add(seq, wellKnownFolderName);
            _wellknownNameToSeq.Add(wellKnownFolderName, seq);
        }
        #endregion Public Methods


        /// <summary>
        /// Сканирует содержимое указанной папки и возвращает первую
        /// дочернюю папку, удовлетворяющую заданному условию отбора.
        /// </summary>
        /// <param name="parentFolderId">Родительская папка, для которой осущест-</param>
        /// <param name="wellknownName">Известное системное имя папки для поиска (если задано</param>
        /// <param name="displayName">Видимое имя папки для поиска (если задано)</param>
        /// <returns>Папка, соотвтетствующая переданному критерию отбора</returns>
        public override BrametraFolder FindFolder(BrametraFolderId parentFolderId, BrametraWellKnownFolderName? wellknownName, string displayName)
        {
            throw new NotImplementedException();
        }


        /// <summary>
        /// Выполняет поиск подпапок на корневом уровне доступного источника информации.
        /// </summary>
        /// <param name="parentFolderId"></param>
        /// <param name="view"></param>
        /// <returns></returns>
        public override BrametraFindFoldersResults FindFolders(BrametraFolderId parentFolderId, BrametraFolderView view)
        {
            // Returns only folders that CreateFolder recorded under this exact parent id. An
            // unknown parent gives an empty result with TotalCount left at its default.
            var findFolderResults = new BrametraFindFoldersResults();

            if (_subfolderCache.ContainsKey(parentFolderId))
            {
                findFolderResults.Folders.AddRange(_subfolderCache[parentFolderId]);
                findFolderResults.TotalCount = findFolderResults.Folders.Count;
            }

            return findFolderResults;
        }

        internal override BrametraFindFoldersResults FindFolders(BrametraWellKnownFolderName parentFolderName, BrametraFolderView view)
        {
            throw new NotImplementedException();
        }


        internal override BrametraFindItemsResults<BrametraItem> FindItems(BrametraFolderId parentFolderId, BrametraSimpleSearchFilter simpleSearchFilter, BrametraItemView view)
        {
            return FindItems(parentFolderId, (BrametraSearchFilter)null, view);
        }


        /// <summary>
        /// Возвращает список элементов в заданной папке (в представлении по умолчанию.
        /// Если задано простое фильтрующее SimpleSearchFilter, то будет выполнено фильтрование
        /// с учётом поля SimpleSearchFilter.QueryText (без поиска по всем полям).
        /// Фильтрования по датам и другим факторам не производится.
        /// </summary>
        /// <param name="parentFolderId">Родительская папка</param>
        /// <param name="view"></param>
        /// <returns></returns>
        public override BrametraFindItemsResults<BrametraItem> FindItems(BrametraFolderId parentFolderId, BrametraItemView view)
        {
            // A configured simple filter goes to the overload that always throws, so item lookup
            // works only when Config.SimpleSearchFilter is null.
            if(Config.SimpleSearchFilter != null)
                return FindItems(parentFolderId, Config.SimpleSearchFilter, view);
            return FindItems(parentFolderId, (BrametraSearchFilter)null, view);
        }
        /// <summary>
        /// Returns the items recorded by SaveItem for this folder, in the order they were saved;
        /// any non-null filter throws.
        /// </summary>
        internal BrametraFindItemsResults<BrametraItem> FindItems(BrametraFolderId parentFolderId, BrametraSearchFilter searchFilter, BrametraItemView view)
        {
            if(searchFilter != null)
                throw new NotImplementedException();

            var findItemResults = new BrametraFindItemsResults<BrametraItem>();
            if(_itemCache.ContainsKey(parentFolderId))
            {
                findItemResults.Items.AddRange(_itemCache[parentFolderId]);
                findItemResults.TotalCount = findItemResults.Items.Count;
            }

            return findItemResults;
        }

        internal override BrametraFindItemsResults<BrametraItem> FindItems(BrametraWellKnownFolderName parentFolderName, BrametraSimpleSearchFilter simpleSearchFilter, BrametraItemView view)
        {
            throw new NotImplementedException();
        }


        internal override BrametraFindItemsResults<BrametraItem> FindItems(BrametraWellKnownFolderName parentFolderName, BrametraItemView view)
        {
            throw new NotImplementedException();
        }


        /// <summary>
        /// Подгружает свойства указанных элементов
        /// </summary>
        /// <param name="items"></param>
        /// <param name="propertySet"></param>
        /// <returns></returns>
        public override List<BrametraItem> BindToItems(IEnumerable<BrametraItem> items, BrametraPropertySet propertySet)
        {
            throw new NotImplementedException();
        }


        #region Operations with Folders

        /// <summary>
        /// Each item copies itself; the count of saved bytes is raised only after a copy succeeds.
        /// </summary>
        public override void CopyItems(IEnumerable<BrametraItem> items, BrametraFolderId destFolderId)
        {
            foreach (var item in items)
            {
                try
                {
                    item.Copy(destFolderId);

                    if (OnItemSaved != null)
                        OnItemSaved(item.Size);
                }
                catch (Exception e)
                {
                    // With SkipOverSavingErrors the failure is reported and the loop moves on to
                    // the next item; otherwise the first failure aborts the rest of the batch.
                    if (Config.SkipOverSavingErrors)
                        OnSavingItemFailed(e, item, "Cannot save an item");
                    else
                        throw;

                }
            }
        }
        

        public override void DeleteItems(IEnumerable<BrametraItemId> itemIds, BrametraDeleteMode deleteMode)
        {
            throw new NotImplementedException();
        }


        /// <summary>
        /// Создаёт папку с именем файла, в которой хранится информация об обрабатываемом почтовом ящике
        /// </summary>
        /// <param name="displayName"></param>
        /// <param name="folderClass"></param>
        /// <param name="wellKnownFolderName"></param>
        /// <param name="parentFolderId"></param>
        public override BrametraFolder CreateFolder(string displayName, string folderClass, BrametraWellKnownFolderName? wellKnownFolderName, BrametraFolderId parentFolderId)
        {
            // The sequence number is taken and advanced first, so every created folder gets a
            // distinct number, even when its well-known name is then rejected as a duplicate.
            CsvFolderId folderId = new CsvFolderId(this, _nextFolderSequenceNumber);
            _nextFolderSequenceNumber++;

            var csvFolder = new CsvFolder(this, folderId);
            // Folders created without a class are treated as mail folders.
            csvFolder.SetProperty(BrametraFolderSchema.FolderClass, folderClass ?? "IPF.Note");
            csvFolder.SetProperty(BrametraFolderSchema.DisplayName, displayName);
            csvFolder.SetProperty(BrametraFolderSchema.WellKnownFolderName, wellKnownFolderName);

            // Only well-known folders are registered for lookup by name; a second folder with the
            // same well-known name throws here, after its number has been used.
            if (wellKnownFolderName.HasValue)
                SaveSequenceNumberFor(wellKnownFolderName.Value, folderId.Seq);
            
            // Определение полного пути размещения папки
            string location = csvFolder.DisplayName;
            // An empty display name falls back to the well-known name, then to "Undefined".
            if (string.IsNullOrEmpty(location))
                location = (csvFolder.WellKnownFolderName != null ? csvFolder.WellKnownFolderName.ToString() : "Undefined");
            
            // The parent's path is prefixed with " - ". A parent that was not created here, such
            // as the root, adds no prefix. Example: parent "Inbox", child "Work" gives "Inbox -
            // Work".
            string parentPath = (_folderToLocationMap.ContainsKey(parentFolderId) ? _folderToLocationMap[parentFolderId] : "");
            if (!string.IsNullOrEmpty(parentPath))
                location = parentPath + " - " + location;

            // Keyed by the new id so that SaveItem and child folders can look the path up later.
            _folderToLocationMap[(CsvFolderId) csvFolder.Id] = location;
            _folderMap[(CsvFolderId) csvFolder.Id] = csvFolder;

            if (!_subfolderCache.ContainsKey(parentFolderId))
                _subfolderCache[parentFolderId] = new List<BrametraFolder>();

            _subfolderCache[parentFolderId].Add(csvFolder);
            
            return csvFolder;
        }

        internal override BrametraFolder CreateFolder(BrametraWellKnownFolderName wellknownFolderName, BrametraFolderId parentFolderId)
        {
            throw new NotImplementedException();
        }


        /// <summary>
        /// Загружает содержимое вложений для указанного элемента
        /// </summary>
        /// <param name="attachments">Вложения</param>
        internal override void LoadAttachments(IEnumerable<BrametraAttachment> attachments)
        {
            throw new NotImplementedException();
        }


        /// <summary>
        /// Загружает содержимое вложений для указанных элементов в рамках одного запроса
        /// (batch-запроса) к серверу на получение приаттаченных файлов
        /// </summary>
        /// <param name="items">Элементы</param>
        /// <param name="failedItems">Элементы, для которых 
        /// при загрузке вложения произошла ошибка</param>
        internal override void LoadAttachments(List<BrametraItem> items, HashSet<BrametraItem> failedItems)
        {
            throw new NotImplementedException();
        }
        #endregion Operations with Folders

        #region Operations with Items

        /// <summary>
        /// Удаляет папку по указанной ссылке
        /// </summary>
        /// <param name="folderId">Папка, подлежащая удалению</param>
        internal override void DeleteFolder(BrametraFolderId folderId, BrametraDeleteMode deleteMode)
        {
            throw new NotImplementedException();
        }


        /// <summary>
        /// Удаляет все элементы из папки по указанной ссылке
        /// </summary>
        /// <param name="folderId">Папка, подлежащая очистке</param>
        internal override void EmptyFolder(BrametraFolderId folderId, BrametraDeleteMode deleteMode, bool deleteSubFolders)
        {
            throw new NotImplementedException();
        }


        /// <summary>
        /// Подгружает свойства указанного элемента
        /// </summary>
        /// <param name="item"></param>
        /// <param name="propertySet"></param>
        /// <returns></returns>
        internal override BrametraItem BindToItem(BrametraItem item, BrametraPropertySet propertySet)
        {
            throw new NotImplementedException();
        }


        /// <summary>
        /// Записывает сведения об элементе строкой в CSV файл
        /// </summary>
        /// <param name="item">Сохраняемый элемент</param>
        /// <param name="destFolderId">Папка, в которую помещается элемент</param>
        internal override void SaveItem(BrametraItem item, BrametraFolderId destFolderId)
        {
            // Known message classes become short labels for the message_type column; any other
            // class is written as it is.
            var itemClass = item.ItemClass;
            switch(item.ItemClass)
            {
                case "IPM.Note":
                case "IPM.Note.SMIME.MultipartSigned":
                case "REPORT.IPM.Note.IPNRN":
                case "REPORT.IPM.Note.IPNNRN":
                case "REPORT.IPM.Note.DR":
                case "REPORT.IPM.Note.NDR":
                    itemClass = "email";
                    break;

                case "IPM.Activity":
                    itemClass = "activity";
                    break;

                case "IPM.Contact":
                    itemClass = "contact";
                    break;

                case "IPM.DistList":
                    itemClass = "contact group";
                    break;

                case "IPM.Appointment":
                    itemClass = "appointment";
                    break;

                case "IPM.Schedule.Meeting.Request":
                    itemClass = "meeting request";
                    break;

                case "IPM.Schedule.Meeting.Canceled":
                    itemClass = "meeting cancellation";
                    break;

                case "IPM.Schedule.Meeting.Resp.Pos":
                case "IPM.Schedule.Meeting.Resp.Tent":
                case "IPM.Schedule.Meeting.Resp.Neg":
                    itemClass = "meeting response";
                    break;

                case "IPM.StickyNote":
                    itemClass = "sticky note";
                    break;

                case "IPM.Task":
                    itemClass = "task";
                    break;
            }



            // Dates use round-trip "o" format and are empty when missing. An item saved to a
            // folder with no recorded path gets "Undefined" as its location.
            var values = new Dictionary<string, dynamic>
            {
                {"subject",             item.Subject},
                {"message_type",        itemClass},
                {"date_sent",           item.DateTimeSent.HasValue ? item.DateTimeSent.Value.ToString("o") : ""},
                {"date_received",       item.DateTimeReceived.HasValue ? item.DateTimeReceived.Value.ToString("o") : ""},
                { "location",           (_folderToLocationMap.ContainsKey(destFolderId) ? _folderToLocationMap[destFolderId] : "Undefined") },
                { "size",               item.Size },
                { "unique_id",          item.UniqueId }
            };


            // The address columns are filled only when the property is present and has the
            // expected type; otherwise they are left out of the dictionary and the writer handles
            // the missing keys.
            if (item.PropertyBag.Contains(BrametraEmailMessageSchema.From))
            {
                var emailFrom = item.PropertyBag[BrametraEmailMessageSchema.From] as BrametraEmailAddress;
                if (emailFrom != null)
                {
                    values["from_full"] = $"{emailFrom.Name} ({emailFrom.Address})";
                    values["from_email"] = emailFrom.Address;
                }
            }

            if (item.PropertyBag.Contains(BrametraEmailMessageSchema.ToRecipients))
            {
                var emailTo = item.PropertyBag[BrametraEmailMessageSchema.ToRecipients] as BrametraEmailAddressCollection;
                if (emailTo != null)
                {
                    values["to_full"] = string.Join("; ", emailTo.Select(t => $"{t.Name} ({t.Address})"));
                    values["to_email"] = $"[{string.Join(",", emailTo.Select(t => $"{t.Address}"))}]";
                }
            }

            if (item.PropertyBag.Contains(BrametraEmailMessageSchema.CcRecipients))
            {
                var emailCc = item.PropertyBag[BrametraEmailMessageSchema.CcRecipients] as BrametraEmailAddressCollection;
                if (emailCc != null)
                {
                    values["cc_full"] = string.Join("; ", emailCc.Select(t => $"{t.Name} ({t.Address})"));
                    values["cc_email"] = $"[{string.Join(",", emailCc.Select(t => $"{t.Address}"))}]";
                }
            }

            // The attachment columns are always written, with 0 when there are no attachments, so
            // they are never blank.
            if (item.Attachments.Count > 0)
            {
                values["attachments_num"] = item.Attachments.Count;
                values["attachments_size"] = item.Attachments.Sum(att => att.Size);
            }
            else
            {
                values["attachments_num"] = 0;
                values["attachments_size"] = 0;
            }

            // Сохранение элемента Exchange в директории не требуется
            _csvDictWriter.WriteRow(values);

            if (!_itemCache.ContainsKey(destFolderId))
                _itemCache[destFolderId] = new List<BrametraItem>();

            _itemCache[destFolderId].Add(item);
        }

        internal override BrametraItem CopyItem(BrametraItem item, BrametraFolderId destFolderId)
        {
            throw new NotImplementedException();
        }


        /// <summary>
        /// Перемещение элемента для CSV не поддерживается.
        /// </summary>
        /// <param name="item"></param>
        /// <param name="destFolderId"></param>
        /// <returns></returns>
        internal override BrametraItem MoveItem(BrametraItem item, BrametraFolderId destFolderId)
        {
            throw new NotImplementedException();
        }


        /// <summary>
        /// Удаление элемента для CSV не поддерживается.
        /// </summary>
        /// <param name="item"></param>
        internal override void DeleteItem(BrametraItem item, BrametraDeleteMode deleteMode)
        {
            throw new NotImplementedException();
        }

        #endregion Operations with Items

        #region Item (email) add methods

        /// <summary>
        /// Creates a new CSV item.
        /// </summary>
        /// <returns></returns>
        public override BrametraItem CreateItem(string itemClass)
        {
            // Only the item class is set here; every other property is filled later by the caller.
            return new CsvItem(this)
            {
                ItemClass = itemClass
            };
        }
        #endregion Item (email) add methods

        #region Checkers

        /// <summary>
        /// Проверяет - можно ли очищать указанную папку
        /// </summary>
        /// <param name="folder"></param>
        /// <returns></returns>
        internal override bool CanFolderBeCleared(BrametraFolder folder)
        {
            throw new NotImplementedException();
        }


        /// <summary>
        /// Проверяет - можно ли удалять указанную папку
        /// </summary>
        /// <param name="folder"></param>
        /// <returns></returns>
        internal override bool CanFolderBeDeleted(BrametraFolder folder)
        {
            throw new NotImplementedException();
        }


        /// <summary>
        /// Проверяет наличие условия для обработки на входе указанной папки
        /// </summary>
        /// <param name="folderClass"></param>
        /// <param name="displayName"></param>
        /// <param name="wellKnownFolderName"></param>
        /// <returns></returns>
        internal override bool SkipFolderToRead(string folderClass, string displayName, BrametraWellKnownFolderName? wellKnownFolderName)
        {
            throw new NotImplementedException();
        }


        /// <summary>
        /// Проверяет наличие условий для обработки на выходе указанной папки
        /// </summary>
        /// <param name="parentFolderId"></param>
        /// <param name="folderClass"></param>
        /// <param name="displayName"></param>
        /// <param name="wellKnownFolderName"></param>
        /// <returns></returns>
        internal override bool SkipFolderToSave(BrametraFolderId parentFolderId, string folderClass, string displayName, BrametraWellKnownFolderName? wellKnownFolderName)
        {
            // Writing to CSV never skips a folder.
            return false;
        }


        /// <summary>
        /// Проверяет необходимость пропуска указанного элемента при сохранении в CSV
        /// </summary>
        /// <param name="itemClass"></param>
        /// <returns></returns>
        internal override bool SkipItemToSave(string itemClass)
        {
            // Writing to CSV never skips an item, whatever its class.
            return false;
        }
        #endregion Checkers
    }
}
