using Brametra.DataAccess.Common;


namespace Brametra.DataAccess.EWS
{
    /// <summary>
    /// Sticky note wrapper; unlike the meeting wrappers its getters have no Contains guard, so
    /// reading an unset property goes straight to the bag indexer.
    /// </summary>
    internal class EwsStickyNote : EwsEmailMessage, IBrametraStickyNote
    {
        public BrametraStickyNoteColor NoteColor
        {
            get
            {
                // No fallback here: relies on the bag holding a color, which the new-item
                // constructor sets.
                return (BrametraStickyNoteColor)this.PropertyBag[BrametraStickyNoteSchema.NoteColor];
            }
            set
            {
                this.PropertyBag[BrametraStickyNoteSchema.NoteColor] = value;
            }
        }

        public int NoteWidth
        {
            get
            {
                return (int)this.PropertyBag[BrametraStickyNoteSchema.NoteWidth];
            }
            set
            {
                this.PropertyBag[BrametraStickyNoteSchema.NoteWidth] = value;
            }
        }

        public int NoteHeight
        {
            get
            {
                return (int)this.PropertyBag[BrametraStickyNoteSchema.NoteHeight];
            }
            set
            {
                this.PropertyBag[BrametraStickyNoteSchema.NoteHeight] = value;
            }
        }
        public int NoteX
        {
            get
            {
                return (int)this.PropertyBag[BrametraStickyNoteSchema.NoteX];
            }
            set
            {
                this.PropertyBag[BrametraStickyNoteSchema.NoteX] = value;
            }
        }

        public int NoteY
        {
            get
            {
                return (int)this.PropertyBag[BrametraStickyNoteSchema.NoteY];
            }
            set
            {
                this.PropertyBag[BrametraStickyNoteSchema.NoteY] = value;
            }
        }

        /// <summary>
        /// New notes get every property set so the unguarded getters have a value: yellow, at 0,0,
        /// sized 100 by 100.
        /// </summary>
        public EwsStickyNote(EwsDataService dataService)
            : base(dataService)
        {
            this.NoteColor = BrametraStickyNoteColor.Yellow;
            this.NoteX = 0;
            this.NoteY = 0;
            this.NoteWidth = 100;
            this.NoteHeight = 100;
        }
        /// <summary>
        /// Wrapped server notes get no defaults; their properties must come from the loaded item.
        /// </summary>
        public EwsStickyNote(EwsDataService dataService, Microsoft.Exchange.WebServices.Data.EmailMessage email)
            : base(dataService, email)
        {
        }
    }
}
