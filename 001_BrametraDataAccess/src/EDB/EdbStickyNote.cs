using Brametra.DataAccess.Common;
using System;

namespace Brametra.DataAccess.EDB
{
    /// <summary>
    /// A sticky note is stored as a mail message with extra note properties in the same property
    /// bag.
    /// </summary>
    internal class EdbStickyNote : EdbEmailMessage, IBrametraStickyNote
    {
        public BrametraStickyNoteColor NoteColor
        {
            // These getters cast without a Contains check, so they rely on the constructor having
            // seeded every note property.
            get { return (BrametraStickyNoteColor)PropertyBag[BrametraStickyNoteSchema.NoteColor]; }
            set { PropertyBag[BrametraStickyNoteSchema.NoteColor] = value; }
        }

        public Int32 NoteWidth
        {
            get { return (Int32)PropertyBag[BrametraStickyNoteSchema.NoteWidth]; }
            set { PropertyBag[BrametraStickyNoteSchema.NoteWidth] = value; }
        }

        public Int32 NoteHeight
        {
            get { return (Int32)PropertyBag[BrametraStickyNoteSchema.NoteHeight]; }
            set { PropertyBag[BrametraStickyNoteSchema.NoteHeight] = value; }
        }

        public Int32 NoteX
        {
            get { return (Int32)PropertyBag[BrametraStickyNoteSchema.NoteX]; }
            set { PropertyBag[BrametraStickyNoteSchema.NoteX] = value; }
        }

        public Int32 NoteY
        {
            get { return (Int32)PropertyBag[BrametraStickyNoteSchema.NoteY]; }
            set { PropertyBag[BrametraStickyNoteSchema.NoteY] = value; }
        }

        /// <summary>
        /// Seeds every note property so the unguarded getters never read a missing key: a yellow
        /// 100 by 100 note at position 0,0.
        /// </summary>
        public EdbStickyNote(EdbDataService dataService, EdbItemId itemId)
            : base(dataService, itemId)
        {
            this.NoteColor = BrametraStickyNoteColor.Yellow;
            this.NoteX = 0;
            this.NoteY = 0;
            this.NoteWidth = 100;
            this.NoteHeight = 100;
        }
    }
}
