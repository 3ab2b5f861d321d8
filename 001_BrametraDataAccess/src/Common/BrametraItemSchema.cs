#region Namespace


#endregion

namespace Brametra.DataAccess.Common
{
    /// <summary>
    /// Represents the schema of an Item.
    /// </summary>
    public class BrametraItemSchema : BrametraServiceObjectSchema
    {
        #region Properties

        /// <summary>
        /// Represents the Id property definition.
        /// </summary>
        public static readonly BrametraPropertyDefinition Id =
            new BrametraComplexPropertyDefinition<BrametraItemId>("ItemId");

        /// <summary>
        /// Represents the Id property definition.
        /// </summary>
        public static readonly BrametraPropertyDefinition UniqueId =
            new BrametraComplexPropertyDefinition<BrametraUniqueId>("UniqueId");

        /// <summary>
        /// Represents the Body property definition.
        /// </summary>
        public static readonly BrametraPropertyDefinition Body =
            new BrametraComplexPropertyDefinition<BrametraMessageBody>("Body");

        /// <summary>
        /// Represents the ItemClass property definition.
        /// </summary>
        public static readonly BrametraPropertyDefinition ItemClass =
            new BrametraStringPropertyDefinition("ItemClass");

        /// <summary>
        /// Represents the ItemFlags property definition.
        /// </summary>
        public static readonly BrametraPropertyDefinition ItemFlags =
            new BrametraIntPropertyDefinition("ItemFlags");

        /// <summary>
        /// Represents the Subject property definition.
        /// </summary>
        public static readonly BrametraPropertyDefinition Subject =
            new BrametraWrappedStringPropertyDefinition("Subject");

        /// <summary>
        /// Represents the Sensitivity property definition.
        /// </summary>
        public static readonly BrametraPropertyDefinition Sensitivity =
            new BrametraGenericPropertyDefinition<BrametraSensitivity>("Sensitivity");

        /// <summary>
        /// Represents the Attachments property definition.
        /// </summary>
        public static readonly BrametraPropertyDefinition Attachments =
            new BrametraAttachmentsPropertyDefinition();

        /// <summary>
        /// Represents the DateTimeReceived property definition.
        /// </summary>
        public static readonly BrametraPropertyDefinition DateTimeReceived =
            new BrametraDateTimePropertyDefinition("DateTimeReceived");

        /// <summary>
        /// Represents the Size property definition.
        /// </summary>
        public static readonly BrametraPropertyDefinition Size =
            new BrametraIntPropertyDefinition("Size");

        /// <summary>
        /// Represents the Categories property definition.
        /// </summary>
        public static readonly BrametraPropertyDefinition Categories =
            new BrametraComplexPropertyDefinition<BrametraStringList>("Categories");

        /// <summary>
        /// Represents the Importance property definition.
        /// </summary>
        public static readonly BrametraPropertyDefinition Importance =
            new BrametraGenericPropertyDefinition<BrametraImportance>("Importance");

        /// <summary>
        /// Represents the InReplyTo property definition.
        /// </summary>
        public static readonly BrametraPropertyDefinition InReplyTo =
            new BrametraWrappedStringPropertyDefinition("InReplyTo");

        /// <summary>
        /// Represents the TransportMessageHeaders property definition.
        /// </summary>
        public static readonly BrametraPropertyDefinition TransportMessageHeaders =
            new BrametraWrappedStringPropertyDefinition("TransportMessageHeaders");

        /// <summary>
        /// Represents the DateTimeSent property definition.
        /// </summary>
        public static readonly BrametraPropertyDefinition DateTimeSent =
            new BrametraDateTimePropertyDefinition("DateTimeSent");

        /// <summary>
        /// Represents the SmartDateTime property definition.
        /// </summary>
        public static readonly BrametraPropertyDefinition SmartDateTime =
            new BrametraDateTimePropertyDefinition("SmartDateTime");

        /// <summary>
        /// Represents the DateTimeCreated property definition.
        /// </summary>
        public static readonly BrametraPropertyDefinition DateTimeCreated =
            new BrametraDateTimePropertyDefinition("DateTimeCreated");

        /// <summary>
        /// Represents the ReminderDueBy property definition.
        /// </summary>
        public static readonly BrametraPropertyDefinition ReminderDueBy =
            new BrametraDateTimePropertyDefinition("ReminderDueBy");

        /// <summary>
        /// Represents the IsReminderSet property definition.
        /// </summary>
        public static readonly BrametraPropertyDefinition IsReminderSet =
            new BrametraBoolPropertyDefinition("IsReminderSet");

        /// <summary>
        /// Represents the ReminderMinutesBeforeStart property definition.
        /// </summary>
        public static readonly BrametraPropertyDefinition ReminderMinutesBeforeStart =
            new BrametraIntPropertyDefinition("ReminderMinutesBeforeStart");

        /// <summary>
        /// Represents the DisplayBcc property definition.
        /// </summary>
        public static readonly BrametraPropertyDefinition DisplayBcc =
            new BrametraWrappedStringPropertyDefinition("DisplayBcc");

        /// <summary>
        /// Represents the DisplayCc property definition.
        /// </summary>
        public static readonly BrametraPropertyDefinition DisplayCc =
            new BrametraWrappedStringPropertyDefinition("DisplayCc");

        /// <summary>
        /// Represents the DisplayTo property definition.
        /// </summary>
        public static readonly BrametraPropertyDefinition DisplayTo =
            new BrametraWrappedStringPropertyDefinition("DisplayTo");

        /// <summary>
        /// Represents the Culture property definition.
        /// </summary>
        public static readonly BrametraPropertyDefinition Culture =
            new BrametraStringPropertyDefinition("Culture");

        /// <summary>
        /// Represents the LastModifiedName property definition.
        /// </summary>
        public static readonly BrametraPropertyDefinition LastModifiedName =
            new BrametraWrappedStringPropertyDefinition("LastModifiedName");

        /// <summary>
        /// Represents the LastModifiedTime property definition.
        /// </summary>
        public static readonly BrametraPropertyDefinition LastModifiedTime =
            new BrametraDateTimePropertyDefinition("LastModifiedTime");

        /// <summary>
        /// Represents the FlagStatus property definition.
        /// </summary>
        public static readonly BrametraPropertyDefinition FlagStatus =
            new BrametraGenericPropertyDefinition<BrametraFlagStatus>("FlagStatus");

        /// <summary>
        /// Represents the ToDoItemFlags property definition.
        /// </summary>
        public static readonly BrametraPropertyDefinition ToDoItemFlags =
            new BrametraGenericPropertyDefinition<BrametraToDoItemFlags>("ToDoItemFlags", /* isNullable = */ true);

        /// <summary>
        /// Represents the FlagCompleteTime property definition.
        /// </summary>
        public static readonly BrametraPropertyDefinition FlagCompleteTime =
            new BrametraDateTimePropertyDefinition("FlagCompleteTime");

        /// <summary>
        /// Represents the FollowupIcon property definition.
        /// </summary>
        public static readonly BrametraPropertyDefinition FollowupIcon =
            new BrametraGenericPropertyDefinition<BrametraFollowupIcon>("FollowupIcon");

        /// <summary>
        /// Represents the IconIndex property definition.
        /// </summary>
        public static readonly BrametraPropertyDefinition IconIndex =
            new BrametraGenericPropertyDefinition<BrametraIconIndex>("IconIndex");

        /// <summary>
        /// Represents the SearchKey property definition.
        /// </summary>
        public static readonly BrametraPropertyDefinition SearchKey =
            new BrametraBinaryPropertyDefinition<BrametraBinaryProperty>("SearchKey");

        /// <summary>
        /// Represents the ChangeKey property definition.
        /// </summary>
        public static readonly BrametraPropertyDefinition ChangeKey =
            new BrametraBinaryPropertyDefinition<BrametraBinaryProperty>("ChangeKey");

        /// <summary>
        /// Represents the TaskComplete property definition.
        /// </summary>
        public static readonly BrametraPropertyDefinition TaskComplete =
            new BrametraBoolPropertyDefinition(
                "TaskComplete",
                /* isNullable = */ true);

        /// <summary>
        /// Represents the TaskStatus property definition.
        /// </summary>
        public static readonly BrametraPropertyDefinition TaskStatus =
            new BrametraGenericPropertyDefinition<BrametraTaskStatus>("TaskStatus", /* isNullable = */true);

        /// <summary>
        /// Represents the PercentageComplete property definition.
        /// </summary>
        public static readonly BrametraPropertyDefinition PercentComplete =
            new BrametraDoublePropertyDefinition("PercentComplete", /* isNullable = */ true);


        /// <summary>
        /// Represents the TaskStartDate property definition.
        /// </summary>
        public static readonly BrametraPropertyDefinition TaskStartDate =
            new BrametraDateTimePropertyDefinition("TaskStartDate", /* isNullable = */ true);

        /// <summary>
        /// Represents the TaskDueDate property definition.
        /// </summary>
        public static readonly BrametraPropertyDefinition TaskDueDate =
            new BrametraDateTimePropertyDefinition("TaskDueDate", /* isNullable = */ true);

        /// <summary>
        /// Represents the TaskDateCompleted property definition.
        /// </summary>
        public static readonly BrametraPropertyDefinition TaskDateCompleted =
            new BrametraDateTimePropertyDefinition("TaskDateCompleted", /* isNullable = */ true);

        /// <summary>
        /// Represents the FlagRequest property definition.
        /// </summary>
        public static readonly BrametraPropertyDefinition FlagRequest =
            new BrametraWrappedStringPropertyDefinition("FlagRequest");

        /// <summary>
        /// Represents the ToDoOrdinalDate property definition.
        /// </summary>
        public static readonly BrametraPropertyDefinition ToDoOrdinalDate =
            new BrametraDateTimePropertyDefinition("ToDoOrdinalDate", /* isNullable = */ true);

        /// <summary>
        /// Represents the ToDoSubOrdinal property definition.
        /// </summary>
        public static readonly BrametraPropertyDefinition ToDoSubOrdinal =
            new BrametraWrappedStringPropertyDefinition("ToDoSubOrdinal");

        /// <summary>
        /// Represents the ToDoTitle property definition.
        /// </summary>
        public static readonly BrametraPropertyDefinition ToDoTitle =
            new BrametraWrappedStringPropertyDefinition("ToDoTitle");

        /// <summary>
        /// Represents the CommonStart property definition.
        /// </summary>
        public static readonly BrametraPropertyDefinition CommonStart =
            new BrametraDateTimePropertyDefinition("CommonStart", /* isNullable = */ true);

        /// <summary>
        /// Represents the CommonEnd property definition.
        /// </summary>
        public static readonly BrametraPropertyDefinition CommonEnd =
            new BrametraDateTimePropertyDefinition("CommonEnd", /* isNullable = */ true);

        #endregion

        /// <summary>
        /// Represents an instance of the schema, and is used to optimize performance of 
        /// Item.Bind() when used with the property set 
        /// FirstClassProperties.
        /// </summary>
        public static readonly BrametraItemSchema Instance = new BrametraItemSchema();

        /// <summary>
        /// Initializes a new instance of the item schema.
        /// </summary>
        internal BrametraItemSchema()
        {
        }

        /// <summary>
        /// Registers the properties.
        /// </summary>
        internal override void RegisterProperties()
        {
            // Calling the base first registers the BrametraServiceObjectSchema properties before
            // the item ones. Contact and email-based schemas inherit this whole list by calling up
            // into this method.
            base.RegisterProperties();

            // The Id field's definition is named "ItemId", not "Id". Name-based lookups must use
            // "ItemId".
            RegisterProperty(Id);
            RegisterProperty(UniqueId);
            // ItemClass is a plain string definition, while Subject and most other text fields
            // here use the wrapped string definition.
            RegisterProperty(ItemClass);
            RegisterProperty(ItemFlags);
            RegisterProperty(Subject);
            RegisterProperty(Sensitivity);
            RegisterProperty(Body);
            // BrametraAttachmentsPropertyDefinition is constructed without a name argument, so its
            // name is set inside that class rather than here.
            RegisterProperty(Attachments);
            // DateTimeReceived, DateTimeSent, DateTimeCreated, ReminderDueBy, LastModifiedTime and
            // FlagCompleteTime use the date definition without isNullable.
            RegisterProperty(DateTimeReceived);
            RegisterProperty(Size);
            // Categories is a BrametraStringList, so it holds several values rather than one
            // string.
            RegisterProperty(Categories);
            RegisterProperty(Importance);
            RegisterProperty(InReplyTo);
            RegisterProperty(TransportMessageHeaders);
            RegisterProperty(DateTimeSent);
            RegisterProperty(DateTimeCreated);
            RegisterProperty(ReminderDueBy);
            RegisterProperty(IsReminderSet);
            RegisterProperty(ReminderMinutesBeforeStart);
            // DisplayBcc, DisplayCc and DisplayTo are single wrapped strings, not recipient
            // collections.
            RegisterProperty(DisplayBcc);
            RegisterProperty(DisplayCc);
            RegisterProperty(DisplayTo);
            RegisterProperty(Culture);
            RegisterProperty(LastModifiedName);
            RegisterProperty(LastModifiedTime);
            RegisterProperty(FlagStatus);
            RegisterProperty(ToDoItemFlags);
            RegisterProperty(FlagCompleteTime);
            RegisterProperty(FollowupIcon);
            RegisterProperty(IconIndex);
            // ChangeKey and SearchKey are binary definitions over BrametraBinaryProperty. They are
            // registered in the reverse of their declaration order.
            RegisterProperty(ChangeKey);
            RegisterProperty(SearchKey);

            // Task properties
            RegisterProperty(TaskComplete);
            // Every task property in this group, including TaskComplete above, is created with
            // isNullable = true.
            RegisterProperty(TaskStatus);
            // PercentComplete is a double, the only double definition in these schemas.
            RegisterProperty(PercentComplete);
            RegisterProperty(TaskStartDate);
            RegisterProperty(TaskDueDate);
            RegisterProperty(TaskDateCompleted);
            
            // Interop task & todoitem
            RegisterProperty(FlagRequest);
            RegisterProperty(ToDoOrdinalDate);
            RegisterProperty(ToDoSubOrdinal);

            // Interop todoitem
            RegisterProperty(ToDoTitle);

            // Interop with task
            RegisterProperty(CommonStart);
            // CommonStart and CommonEnd are both created with isNullable = true, like the task
            // dates.
            RegisterProperty(CommonEnd);
        }
    }
}
