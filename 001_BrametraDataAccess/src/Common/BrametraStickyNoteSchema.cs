#region Namespace


#endregion

namespace Brametra.DataAccess.Common
{
    /// <summary>
    /// Represents the schema of a sticky note: an e-mail message with a colour, a size and a position.
    /// </summary>
    internal class BrametraStickyNoteSchema : BrametraEmailMessageSchema
    {
        #region Properties

        /// <summary>
        /// Represents the NoteColor property definition.
        /// </summary>
        public static readonly BrametraPropertyDefinition NoteColor =
            new BrametraGenericPropertyDefinition<BrametraStickyNoteColor>("NoteColor");

        /// <summary>
        /// Represents the NoteWidth property definition.
        /// </summary>
        public static readonly BrametraPropertyDefinition NoteWidth =
            new BrametraIntPropertyDefinition("NoteWidth");

        /// <summary>
        /// Represents the NoteHeight property definition.
        /// </summary>
        public static readonly BrametraPropertyDefinition NoteHeight =
            new BrametraIntPropertyDefinition("NoteHeight");

        /// <summary>
        /// Represents the NoteX property definition.
        /// </summary>
        public static readonly BrametraPropertyDefinition NoteX =
            new BrametraIntPropertyDefinition("NoteX");

        /// <summary>
        /// Represents the NoteY property definition.
        /// </summary>
        public static readonly BrametraPropertyDefinition NoteY =
            new BrametraIntPropertyDefinition("NoteY");

        #endregion

        /// <summary>
        /// Represents an instance of the schema, and is used to optimize performance of 
        /// Item.Bind() when used with the property set 
        /// FirstClassProperties.
        /// </summary>
        public static readonly BrametraStickyNoteSchema Instance = new BrametraStickyNoteSchema();

        /// <summary>
        /// Initializes a new instance of the schema.
        /// </summary>
        internal BrametraStickyNoteSchema()
        {
        }

        /// <summary>
        /// Registers the properties.
        /// </summary>
        internal override void RegisterProperties()
        {
            // The base call registers the e-mail message properties first.
            base.RegisterProperties();

            RegisterProperty(NoteColor);
            RegisterProperty(NoteWidth);
            RegisterProperty(NoteHeight);
            RegisterProperty(NoteX);
            RegisterProperty(NoteY);
        }
    }
}
