using System;
using System.Linq;

namespace Brametra.DataAccess.Common
{
	public abstract class BrametraItem : BrametraServiceObject, IBrametraItem
	{
        private BrametraItemSchema schema_;

        public abstract BrametraItemId Id { get; }
		
		public abstract void CopyAllPropertiesTo(BrametraItem item);

		public abstract void CopyAllPropertiesTo(BrametraPropertyBag brametraPropertyBag);

		public abstract void CopyAllPropertiesFrom(BrametraItem item);

		public abstract void CopyAllPropertiesFrom(BrametraPropertyBag brametraPropertyBag);

		public abstract void CopyAllAttachmentsTo(BrametraItem item);

		public abstract void CopyAllAttachmentsFrom(BrametraItem item);

		public abstract BrametraPropertyBag GetAllProperties();

        public abstract void Delete(BrametraDeleteMode deleteMode);

		public abstract void Save(BrametraFolderId destFolderId);

		public abstract BrametraItem Move(BrametraFolderId destinationFolderId);


		public abstract void LoadAttachments();
		
		private BrametraPropertyBag propertyBag_ = new BrametraPropertyBag();

        internal BrametraPropertyBag PropertyBag
        {
            get { return this.propertyBag_; }
        }

        /// <summary>
        /// Gets the item's schema.
        /// </summary>        
        public BrametraItemSchema Schema
        {
            get
            {
                // The schema is picked once, on first access, and cached. Interface checks run in
                // order, so an item implementing several of these interfaces gets the first one
                // that matches. Meeting types are tested before email, and anything unmatched
                // falls back to the base item schema.
                if (this.schema_ == null)
                {
                    if (this is IBrametraMeetingRequest)
                    {
                        this.schema_ = BrametraMeetingRequestSchema.Instance;
                    }
                    else if (this is IBrametraMeetingResponse)
                    {
                        this.schema_ = BrametraMeetingResponseSchema.Instance;
                    }
                    else if (this is IBrametraMeetingCancellation)
                    {
                        this.schema_ = BrametraMeetingCancellationSchema.Instance;
                    }
                    else if (this is IBrametraStickyNote)
                    {
                        this.schema_ = BrametraStickyNoteSchema.Instance;
                    }
                    else if (this is IBrametraActivity)
                    {
                        this.schema_ = BrametraActivitySchema.Instance;
                    }
                    else if (this is IBrametraEmailMessage)
                    {
                        this.schema_ = BrametraEmailMessageSchema.Instance;
                    }
                    else if (this is IBrametraContact)
                    {
                        this.schema_ = BrametraContactSchema.Instance;
                    }
                    else if (this is IBrametraContactGroup)
                    {
                        this.schema_ = BrametraContactGroupSchema.Instance;
                    }
                    else if (this is IBrametraAppointment)
                    {
                        this.schema_ = BrametraAppointmentSchema.Instance;
                    }
                    else if (this is IBrametraTask)
                    {
                        this.schema_ = BrametraTaskSchema.Instance;
                    }
                    else
                    {
                        this.schema_ = BrametraItemSchema.Instance;
                    }
                }

                return this.schema_;
            }
        }

        #region messy properties
        /// <summary>
        /// Gets the unique Id of the item.
        /// </summary>
        public BrametraUniqueId UniqueId
        {
            get
            {
                // Every getter in this region returns null, 0 or a default when the property is
                // absent from the bag, and never throws. Setters always write, even when the value
                // is null.
                if (!this.propertyBag_.Contains(BrametraItemSchema.UniqueId))
                {
                    return null;
                }
                else
                {
                    return (BrametraUniqueId)this.propertyBag_[BrametraItemSchema.UniqueId];
                }
            }

            set
            {
                this.propertyBag_[BrametraItemSchema.UniqueId] = value;
            }
        }

        /// <summary>
        /// Gets or sets the type of the item.
        /// </summary>
        /// <value>The type of the item.</value>
        public string ItemClass
        {
            get
            {
                if (!this.propertyBag_.Contains(BrametraItemSchema.ItemClass))
                {
                    return null;
                }
                else
                {
                    return (string)this.propertyBag_[BrametraItemSchema.ItemClass];
                }
            }

            set
            {
                this.propertyBag_[BrametraItemSchema.ItemClass] = value;
            }
        }

        /// <summary>
        /// Gets or sets the ItemFlags (a bitwize or of BrametraMessageFlags)
        /// </summary>
        /// <value>The message flags.</value>
        public int ItemFlags
        {
            get
            {
                if (!this.propertyBag_.Contains(BrametraItemSchema.ItemFlags))
                {
                    return 0;
                }
                else
                {
                    return (int)this.propertyBag_[BrametraItemSchema.ItemFlags];
                }
            }

            set
            {
                this.propertyBag_[BrametraItemSchema.ItemFlags] = value;
            }
        }

        /// <summary>
        /// Gets or sets the subject of the item.
        /// </summary>
        /// <value>The subject.</value>
        public string Subject
        {
            get
            {
                if (!this.propertyBag_.Contains(BrametraItemSchema.Subject))
                {
                    return null;
                }
                else
                {
                    return (string)this.propertyBag_[BrametraItemSchema.Subject];
                }
            }

            set
            {
                this.propertyBag_[BrametraItemSchema.Subject] = value;
            }
        }

        /// <summary>
        /// Gets or sets the sensitivity of the item.
        /// </summary>
        /// <value>The sensitivity.</value>
        public BrametraSensitivity? Sensitivity
        {
            get
            {
                if (!this.propertyBag_.Contains(BrametraItemSchema.Sensitivity))
                {
                    return null;
                }
                else
                {
                    return (BrametraSensitivity?)this.propertyBag_[BrametraItemSchema.Sensitivity];
                }
            }

            set
            {
                this.propertyBag_[BrametraItemSchema.Sensitivity] = value;
            }
        }

        /// <summary>
        /// Gets the attachments of the item.
        /// </summary>
        /// <value>The attachments.</value>
        public BrametraAttachmentCollection Attachments
        {
            get
            {
                // Reading Attachments creates and stores an empty collection when none is present,
                // so the getter alters the bag.
                if (!this.propertyBag_.Contains(BrametraItemSchema.Attachments))
                {
                    this.propertyBag_[BrametraItemSchema.Attachments] = new BrametraAttachmentCollection();
                }

                return (BrametraAttachmentCollection)this.propertyBag_[BrametraItemSchema.Attachments];
            }
        }

        /// <summary>
        /// Gets or sets the date the item was received.
        /// </summary>
        /// <value>The date time received.</value>
        public DateTime? DateTimeReceived
        {
            get
            {
                if (!this.propertyBag_.Contains(BrametraItemSchema.DateTimeReceived))
                {
                    return null;
                }
                else
                {
                    return (DateTime?)this.propertyBag_[BrametraItemSchema.DateTimeReceived];
                }
            }

            set
            {
                this.propertyBag_[BrametraItemSchema.DateTimeReceived] = value;
            }
        }

        /// <summary>
        /// Gets the size of the item.
        /// </summary>
        /// <value>The size.</value>
        public int Size
        {
            get
            {
                if (!this.propertyBag_.Contains(BrametraItemSchema.Size))
                {
                    return 0;
                }
                else
                {
                    return (int)this.propertyBag_[BrametraItemSchema.Size];
                }
            }
        }

        /// <summary>
        /// Gets the list of categories this item belongs to.
        /// </summary>
        /// <value>The categories.</value>
        public BrametraStringList Categories
        {
            get
            {
                // As with Attachments, reading Categories stores an empty list when none is
                // present.
                if (!this.propertyBag_.Contains(BrametraItemSchema.Categories))
                {
                    this.propertyBag_[BrametraItemSchema.Categories] = new BrametraStringList();
                }

                return (BrametraStringList)this.propertyBag_[BrametraItemSchema.Categories];
            }
        }

        /// <summary>
        /// Gets or sets the importance of the item.
        /// </summary>
        /// <value>The importance.</value>
        public BrametraImportance? Importance
        {
            get
            {
                if (!this.propertyBag_.Contains(BrametraItemSchema.Importance))
                {
                    return null;
                }
                else
                {
                    return (BrametraImportance?)this.propertyBag_[BrametraItemSchema.Importance];
                }
            }

            set
            {
                this.propertyBag_[BrametraItemSchema.Importance] = value;
            }
        }

        /// <summary>
        /// Gets or sets the in-reply-to which contains the internet message id of the message being replied to.
        /// </summary>
        /// <value>The in reply to.</value>
        public string InReplyTo
        {
            get
            {
                if (!this.propertyBag_.Contains(BrametraItemSchema.InReplyTo))
                {
                    return null;
                }
                else
                {
                    return (string)this.propertyBag_[BrametraItemSchema.InReplyTo];
                }
            }

            set
            {
                this.propertyBag_[BrametraItemSchema.InReplyTo] = value;
            }
        }

        /// <summary>
        /// Gets the transport headers of the item.
        /// </summary>
        /// <value>The transport headers.</value>
        public string TransportMessageHeaders
        {
            get
            {
                if (!this.propertyBag_.Contains(BrametraItemSchema.TransportMessageHeaders))
                {
                    return null;
                }
                else
                {
                    return (string)this.propertyBag_[BrametraItemSchema.TransportMessageHeaders];
                }
            }
        }


        /// <summary>
        /// Gets or sets a value indicating whether this instance is read.
        /// </summary>
        /// <value><c>true</c> if this instance is read; otherwise, <c>false</c>.</value>
        public bool IsRead
        {
            get
            {
                // This tests a single bit of ItemFlags. An absent ItemFlags counts as 0, so the
                // item reads as unread.
                return ((this.ItemFlags & (int)BrametraMessageFlags.Read) != (int)BrametraMessageFlags.None);
            }

            set
            {
                // The setter reads the current flags and changes only the Read bit, so all other
                // bits are kept.
                int msgFlags = this.ItemFlags;
                if (value)
                {
                    msgFlags |= (int)BrametraMessageFlags.Read;
                }
                else
                {
                    msgFlags &= ~(int)BrametraMessageFlags.Read;
                }

                this.propertyBag_[BrametraItemSchema.ItemFlags] = msgFlags;
            }
        }



        /// <summary>
        /// Gets or sets a value indicating whether this instance is submitted.
        /// </summary>
        /// <value><c>true</c> if this instance is submitted; otherwise, <c>false</c>.</value>
        public bool IsSubmitted
        {
            get
            {
                return ((this.ItemFlags & (int)BrametraMessageFlags.Submitted) != (int)BrametraMessageFlags.None);
            }

            set
            {
                // Only the Submitted bit is changed; the remaining flags are left as they are.
                int msgFlags = this.ItemFlags;
                if (value)
                {
                    msgFlags |= (int)BrametraMessageFlags.Submitted;
                }
                else
                {
                    msgFlags &= ~(int)BrametraMessageFlags.Submitted;
                }

                this.propertyBag_[BrametraItemSchema.ItemFlags] = msgFlags;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is draft.
        /// </summary>
        /// <value><c>true</c> if this instance is draft; otherwise, <c>false</c>.</value>
        public bool IsDraft
        {
            get
            {
                return ((this.ItemFlags & (int)BrametraMessageFlags.Draft) != (int)BrametraMessageFlags.None);
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is from me.
        /// </summary>
        /// <value><c>true</c> if this instance is from me; otherwise, <c>false</c>.</value>
        public bool IsFromMe
        {
            get
            {
                return ((this.ItemFlags & (int)BrametraMessageFlags.FromMe) != (int)BrametraMessageFlags.None);
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is resend.
        /// </summary>
        /// <value><c>true</c> if this instance is resend; otherwise, <c>false</c>.</value>
        public bool IsResend
        {
            get
            {
                return ((this.ItemFlags & (int)BrametraMessageFlags.Resend) != (int)BrametraMessageFlags.None);
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is unmodified.
        /// </summary>
        /// <value><c>true</c> if this instance is unmodified; otherwise, <c>false</c>.</value>
        public bool IsUnmodified
        {
            get
            {
                return ((this.ItemFlags & (int)BrametraMessageFlags.Unmodified) != (int)BrametraMessageFlags.None);
            }
        }

        /// <summary>
        /// Gets or sets the date the item was sent.
        /// </summary>
        /// <value>The date time sent.</value>
        public DateTime? DateTimeSent
        {
            get
            {
                if (!this.propertyBag_.Contains(BrametraItemSchema.DateTimeSent))
                {
                    return null;
                }
                else
                {
                    return (DateTime?)this.propertyBag_[BrametraItemSchema.DateTimeSent];
                }
            }

            set
            {
                this.propertyBag_[BrametraItemSchema.DateTimeSent] = value;
            }
        }

        /// <summary>
        /// Gets or sets the creation time of the item.
        /// </summary>
        /// <value>The creation time.</value>
        public DateTime? DateTimeCreated
        {
            get
            {
                if (!this.propertyBag_.Contains(BrametraItemSchema.DateTimeCreated))
                {
                    return null;
                }
                else
                {
                    return (DateTime?)this.propertyBag_[BrametraItemSchema.DateTimeCreated];
                }
            }

            set
            {
                this.propertyBag_[BrametraItemSchema.DateTimeCreated] = value;
            }
        }

        /// <summary>
        /// Gets or sets the date and time when this item's reminder is due.
        /// </summary>
        /// <value>The reminder due by.</value>
        public DateTime? ReminderDueBy
        {
            get
            {
                if (!this.propertyBag_.Contains(BrametraItemSchema.ReminderDueBy))
                {
                    return null;
                }
                else
                {
                    return (DateTime?)this.propertyBag_[BrametraItemSchema.ReminderDueBy];
                }
            }

            set
            {
                this.propertyBag_[BrametraItemSchema.ReminderDueBy] = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is reminder set.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is reminder set; otherwise, <c>false</c>.
        /// </value>
        public bool? IsReminderSet
        {
            get
            {
                if (!this.propertyBag_.Contains(BrametraItemSchema.IsReminderSet))
                {
                    return null;
                }
                else
                {
                    return (bool?)this.propertyBag_[BrametraItemSchema.IsReminderSet];
                }
            }

            set
            {
                this.propertyBag_[BrametraItemSchema.IsReminderSet] = value;
            }
        }

        /// <summary>
        /// Gets or sets the reminder minutes beforestart.
        /// </summary>
        /// <value>The reminder minutes beforestart.</value>
        public int? ReminderMinutesBeforeStart
        {
            get
            {
                if (!this.propertyBag_.Contains(BrametraItemSchema.ReminderMinutesBeforeStart))
                {
                    return null;
                }
                else
                {
                    return (int?)this.propertyBag_[BrametraItemSchema.ReminderMinutesBeforeStart];
                }
            }

            set
            {
                this.propertyBag_[BrametraItemSchema.ReminderMinutesBeforeStart] = value;
            }
        }

        /// <summary>
        /// Gets or sets the display Bcc.
        /// </summary>
        /// <value>The display Bcc.</value>
        public string DisplayBcc
        {
            get
            {
                if (!this.propertyBag_.Contains(BrametraItemSchema.DisplayBcc))
                {
                    return null;
                }
                else
                {
                    return (string)this.propertyBag_[BrametraItemSchema.DisplayBcc];
                }
            }

            set
            {
                this.propertyBag_[BrametraItemSchema.DisplayBcc] = value;
            }
        }

        /// <summary>
        /// Gets or sets the display Cc.
        /// </summary>
        /// <value>The display Cc.</value>
        public string DisplayCc
        {
            get
            {
                if (!this.propertyBag_.Contains(BrametraItemSchema.DisplayCc))
                {
                    return null;
                }
                else
                {
                    return (string)this.propertyBag_[BrametraItemSchema.DisplayCc];
                }
            }

            set
            {
                this.propertyBag_[BrametraItemSchema.DisplayCc] = value;
            }
        }

        /// <summary>
        /// Gets or sets the display To.
        /// </summary>
        /// <value>The display To.</value>
        public string DisplayTo
        {
            get
            {
                if (!this.propertyBag_.Contains(BrametraItemSchema.DisplayTo))
                {
                    return null;
                }
                else
                {
                    return (string)this.propertyBag_[BrametraItemSchema.DisplayTo];
                }
            }

            set
            {
                this.propertyBag_[BrametraItemSchema.DisplayTo] = value;
            }
        }

        /// <summary>
        /// Gets the body of the item.
        /// </summary>
        /// <value>The body.</value>
        public BrametraMessageBody Body
        {
            get
            {
                // Reading Body stores a new empty body when none is present.
                if (!this.propertyBag_.Contains(BrametraItemSchema.Body))
                {
                    this.propertyBag_[BrametraItemSchema.Body] = new BrametraMessageBody();
                }

                return (BrametraMessageBody)this.propertyBag_[BrametraItemSchema.Body];
            }

            set
            {
                this.propertyBag_[BrametraItemSchema.Body] = value;
            }
        }

        /// <summary>
        /// Gets the date and time when the item was last modified
        /// </summary>
        public DateTime? LastModifiedTime
        {
            get
            {
                if (!this.propertyBag_.Contains(BrametraItemSchema.LastModifiedTime))
                {
                    return null;
                }
                else
                {
                    return (DateTime?)this.propertyBag_[BrametraItemSchema.LastModifiedTime];
                }
            }

            set
            {
                this.propertyBag_[BrametraItemSchema.LastModifiedTime] = value;
            }
        }

        /// <summary>
        /// Gets or sets the flag status.
        /// </summary>
        /// <value>The flag status.</value>
        public BrametraFlagStatus? FlagStatus
        {
            get
            {
                if (!this.propertyBag_.Contains(BrametraItemSchema.FlagStatus))
                {
                    return null;
                }
                else
                {
                    return (BrametraFlagStatus?)this.propertyBag_[BrametraItemSchema.FlagStatus];
                }
            }

            set
            {
                this.propertyBag_[BrametraItemSchema.FlagStatus] = value;
            }
        }


        /// <summary>
        /// Gets or sets the To Do flags.
        /// </summary>
        /// <value>The To Do flags.</value>
        public BrametraToDoItemFlags? ToDoItemFlags
        {
            get
            {
                if (!this.propertyBag_.Contains(BrametraItemSchema.ToDoItemFlags))
                {
                    return null;
                }
                else
                {
                    return (BrametraToDoItemFlags?)this.propertyBag_[BrametraItemSchema.ToDoItemFlags];
                }
            }

            set
            {
                this.propertyBag_[BrametraItemSchema.ToDoItemFlags] = value;
            }
        }

        /// <summary>
        /// Gets or sets the flag complete time.
        /// </summary>
        /// <value>The flag complete time.</value>
        public DateTime? FlagCompleteTime
        {
            get
            {
                if (!this.propertyBag_.Contains(BrametraItemSchema.FlagCompleteTime))
                {
                    return null;
                }
                else
                {
                    return (DateTime?)this.propertyBag_[BrametraItemSchema.FlagCompleteTime];
                }
            }

            set
            {
                this.propertyBag_[BrametraItemSchema.FlagCompleteTime] = value;
            }
        }


        /// <summary>
        /// Gets or sets the followup icon.
        /// </summary>
        /// <value>The followup icon.</value>
        public BrametraFollowupIcon? FollowupIcon
        {
            get
            {
                if (!this.propertyBag_.Contains(BrametraItemSchema.FollowupIcon))
                {
                    return null;
                }
                else
                {
                    return (BrametraFollowupIcon?)this.propertyBag_[BrametraItemSchema.FollowupIcon];
                }
            }

            set
            {
                this.propertyBag_[BrametraItemSchema.FollowupIcon] = value;
            }
        }

        /// <summary>
        /// Gets or sets the index of the icon.
        /// </summary>
        /// <value>The index of the icon.</value>
        public BrametraIconIndex IconIndex
        {
            get
            {
                if (!this.propertyBag_.Contains(BrametraItemSchema.IconIndex))
                {
                    // When IconIndex is absent, NewMail is returned instead of null.
                    return BrametraIconIndex.NewMail;
                }
                else
                {
                    return (BrametraIconIndex)this.propertyBag_[BrametraItemSchema.IconIndex];
                }
            }

            set
            {
                this.propertyBag_[BrametraItemSchema.IconIndex] = value;
            }
        }

        /// <summary>
        /// Gets or sets the search key.
        /// </summary>
        /// <value>The search key.</value>
        public byte[] SearchKey
        {
            get
            {
                if (!this.propertyBag_.Contains(BrametraItemSchema.SearchKey))
                {
                    return null;
                }
                else
                {
                    // The binary is wrapped in BrametraBinaryProperty in the bag and unwrapped on
                    // read.
                    return ((BrametraBinaryProperty)this.propertyBag_[BrametraItemSchema.SearchKey]).Binary;
                }
            }

            set
            {
                this.propertyBag_[BrametraItemSchema.SearchKey] = new BrametraBinaryProperty(value);
            }
        }


        /// <summary>
        /// Gets or sets the change key.
        /// </summary>
        /// <value>The change key.</value>
        public byte[] ChangeKey
        {
            get
            {
                if (!this.propertyBag_.Contains(BrametraItemSchema.ChangeKey))
                {
                    return null;
                }
                else
                {
                    return ((BrametraBinaryProperty)this.propertyBag_[BrametraItemSchema.ChangeKey]).Binary;
                }
            }

            set
            {
                this.propertyBag_[BrametraItemSchema.ChangeKey] = new BrametraBinaryProperty(value);
            }
        }


        /// <summary>
        /// Whether or not the task is complete
        /// </summary>
        /// <value><c>true</c> if [task complete]; otherwise, <c>false</c>.</value>
        public bool? TaskComplete
        {
            get
            {
                if (!this.propertyBag_.Contains(BrametraItemSchema.TaskComplete))
                {
                    return null;
                }
                else
                {
                    return (bool?)this.propertyBag_[BrametraItemSchema.TaskComplete];
                }
            }

            set
            {
                this.propertyBag_[BrametraItemSchema.TaskComplete] = value;
            }
        }


        /// <summary>
        /// Gets or sets the status of this task.
        /// </summary>
        /// <value>The status of the task.</value>
        public BrametraTaskStatus? TaskStatus
        {
            get
            {
                if (!this.propertyBag_.Contains(BrametraItemSchema.TaskStatus))
                {
                    return null;
                }
                else
                {
                    return (BrametraTaskStatus?)this.propertyBag_[BrametraItemSchema.TaskStatus];
                }
            }

            set
            {
                this.propertyBag_[BrametraItemSchema.TaskStatus] = value;
            }
        }

        /// <summary>
        /// Gets or sets the percent completion of this task.
        /// </summary>
        /// <value>The percent complete.</value>
        public double? PercentComplete
        {
            get
            {
                if (!this.propertyBag_.Contains(BrametraItemSchema.PercentComplete))
                {
                    return null;
                }
                else
                {
                    return (double?)this.propertyBag_[BrametraItemSchema.PercentComplete];
                }
            }

            set
            {
                this.propertyBag_[BrametraItemSchema.PercentComplete] = value;
            }
        }



        /// <summary>
        /// Gets or sets the date on which this task starts.
        /// </summary>
        /// <value>The task start date.</value>
        public DateTime? TaskStartDate
        {
            get
            {
                if (!this.propertyBag_.Contains(BrametraItemSchema.TaskStartDate))
                {
                    return null;
                }
                else
                {
                    return (DateTime?)this.propertyBag_[BrametraItemSchema.TaskStartDate];
                }
            }

            set
            {
                this.propertyBag_[BrametraItemSchema.TaskStartDate] = value;
            }
        }


        /// <summary>
        /// Gets or sets the date on which this task is due.
        /// </summary>
        /// <value>The task due date.</value>
        public DateTime? TaskDueDate
        {
            get
            {
                if (!this.propertyBag_.Contains(BrametraItemSchema.TaskDueDate))
                {
                    return null;
                }
                else
                {
                    return (DateTime?)this.propertyBag_[BrametraItemSchema.TaskDueDate];
                }
            }

            set
            {
                this.propertyBag_[BrametraItemSchema.TaskDueDate] = value;
            }
        }


        /// <summary>
        /// Gets or sets the date the task was completed.
        /// </summary>
        /// <value>The task date completed.</value>
        public DateTime? TaskDateCompleted
        {
            get
            {
                if (!this.propertyBag_.Contains(BrametraItemSchema.TaskDateCompleted))
                {
                    return null;
                }
                else
                {
                    return (DateTime?)this.propertyBag_[BrametraItemSchema.TaskDateCompleted];
                }
            }

            set
            {
                this.propertyBag_[BrametraItemSchema.TaskDateCompleted] = value;
            }
        }


        

        /// <summary>
        /// Gets or sets the follow up flag for the task.
        /// </summary>
        /// <value>The flag request.</value>
        public string FlagRequest
        {
            get
            {
                if (!this.propertyBag_.Contains(BrametraItemSchema.FlagRequest))
                {
                    return null;
                }
                else
                {
                    return (string)this.propertyBag_[BrametraItemSchema.FlagRequest];
                }
            }

            set
            {
                this.propertyBag_[BrametraItemSchema.FlagRequest] = value;
            }
        }


        /// <summary>
        /// Gets or sets the To-do item's Ordinal date.
        /// </summary>
        /// <value>The Ordinal date.</value>
        public DateTime? ToDoOrdinalDate
        {
            get
            {
                if (!this.propertyBag_.Contains(BrametraItemSchema.ToDoOrdinalDate))
                {
                    return null;
                }
                else
                {
                    return (DateTime?)this.propertyBag_[BrametraItemSchema.ToDoOrdinalDate];
                }
            }

            set
            {
                this.propertyBag_[BrametraItemSchema.ToDoOrdinalDate] = value;
            }
        }


        /// <summary>
        /// Gets or sets the To-do item's sub-ordinal.
        /// </summary>
        /// <value>The sub-ordinal.</value>
        public string ToDoSubOrdinal
        {
            get
            {
                if (!this.propertyBag_.Contains(BrametraItemSchema.ToDoSubOrdinal))
                {
                    return null;
                }
                else
                {
                    return (string)this.propertyBag_[BrametraItemSchema.ToDoSubOrdinal];
                }
            }

            set
            {
                this.propertyBag_[BrametraItemSchema.ToDoSubOrdinal] = value;
            }
        }

        /// <summary>
        /// Gets or sets the To-do item's title.
        /// </summary>
        /// <value>The To-do title.</value>
        public string ToDoTitle
        {
            get
            {
                if (!this.propertyBag_.Contains(BrametraItemSchema.ToDoTitle))
                {
                    return null;
                }
                else
                {
                    return (string)this.propertyBag_[BrametraItemSchema.ToDoTitle];
                }
            }

            set
            {
                this.propertyBag_[BrametraItemSchema.ToDoTitle] = value;
            }
        }


        /// <summary>
        /// Gets or sets the starting date and time of the appointment.
        /// </summary>
        /// <value>The start.</value>
        public DateTime? CommonStart
        {
            get
            {
                if (!this.propertyBag_.Contains(BrametraItemSchema.CommonStart))
                {
                    return null;
                }
                else
                {
                    return (DateTime?)this.propertyBag_[BrametraItemSchema.CommonStart];
                }
            }

            set
            {
                this.propertyBag_[BrametraItemSchema.CommonStart] = value;
            }
        }

        /// <summary>
        /// Gets or sets the ending/due date and time of the appointment or task.
        /// </summary>
        /// <value>The end.</value>
        public DateTime? CommonEnd
        {
            get
            {
                if (!this.propertyBag_.Contains(BrametraItemSchema.CommonEnd))
                {
                    return null;
                }
                else
                {
                    return (DateTime?)this.propertyBag_[BrametraItemSchema.CommonEnd];
                }
            }

            set
            {
                this.propertyBag_[BrametraItemSchema.CommonEnd] = value;
            }
        }

        #endregion
        internal object GetProperty(BrametraPropertyDefinition propertyDefinition)
	  {
		  return this.propertyBag_[propertyDefinition];
	  }

	  internal virtual void SetProperty(BrametraPropertyDefinition propertyDefinition, object value)
	  {
		  this.propertyBag_[propertyDefinition] = value;
	  }

	  public virtual BrametraItem Copy(BrametraFolderId destFolderId)
	  {
		  // The copy is created through the destination's data service, using this item's class.
		  // If that returns null, nothing is copied and null is returned.
		  BrametraItem copiedItem = destFolderId.DataService.CreateItem(this.ItemClass);
		  if (copiedItem != null)
		  {
			  // Properties and attachments must be copied before Save, so that they are stored in
			  // the destination folder.
			  copiedItem.CopyAllPropertiesFrom(this);
			  copiedItem.CopyAllAttachmentsFrom(this);
			  copiedItem.Save(destFolderId);
		  }

		  return copiedItem;
	  }

        public BrametraItem Copy(BrametraWellKnownFolderName destinationFolderName)
		{
			// The well-known name is turned into a folder id via this item's own data service.
			return Copy(DataService.NewBrametraFolderId(destinationFolderName));
		}

        public BrametraItem Move(BrametraWellKnownFolderName destinationFolderName)
		{
			return Move(DataService.NewBrametraFolderId(destinationFolderName));
		}
		
		protected BrametraItem(BrametraDataService service)
			: base(service)
		{}

        internal void SaveAttachmentsFiles()
        {
            // This passes the Attachments getter, so an empty collection is created on the item if
            // it had none.
            DataService.SaveAttachmentsFiles(this.Attachments);
        }

        internal void DeleteAttachmentsFiles()
        {
            DataService.DeleteAttachmentsFiles(this.Attachments);
        }

        internal virtual bool IsEqualTo(BrametraItem other)
        {
            // The base class reports no item as equal to any other, including itself. Subclasses
            // override this to compare.
            return false;
        }
    }
}
