/*
 * A typed list of MachineProfileEntry objects built on WithEventsCollection, with every typed
 * member passing its work to the inherited List. The range adders feed each element through Add,
 * so bulk and single additions follow the same path.
 */
using System;

namespace ZaltaVex.Licensing.v5
{
    [Serializable]
    internal sealed class MachineProfileEntryCollection : WithEventsCollection
    {
        public MachineProfileEntryCollection()
        {
        }

        #region Object Model

        public MachineProfileEntry this[ int index ]
        {
            // The `as` cast means an element of another type reads back as null instead of
            // throwing.
            get { return this.List[ index ] as MachineProfileEntry; }
            set { this.List[ index ] = value; }
        }

        public int Add( MachineProfileEntry item )
        {
            // Returns the position that List.Add reports for the new item.
            return this.List.Add( item );
        }

        public void AddRange( MachineProfileEntry[] items )
        {
            // A null array is ignored quietly rather than raising an exception.
            if ( items == null )
                return;
            foreach ( MachineProfileEntry item in items )
            {
                // Items are added one at a time in array order, so the list grows by one for each
                // element.
                this.Add( item );
            }
        }

        public void AddRange( MachineProfileEntryCollection items )
        {
            // A null collection is likewise ignored.
            if ( items == null )
                return;
            foreach ( MachineProfileEntry item in items )
            {
                this.Add( item );
            }
        }

        public void Insert( int index, MachineProfileEntry item )
        {
            this.List.Insert( index, item );
        }

        public void Remove( MachineProfileEntry item )
        {
            this.List.Remove( item );
        }

        public void CopyTo( MachineProfileEntry[] array, int index )
        {
            this.List.CopyTo( array, index );
        }

        public int IndexOf( MachineProfileEntry item )
        {
            return this.List.IndexOf( item );
        }

        public bool Contains( MachineProfileEntry item )
        {
            return this.List.Contains( item );
        }

        #region WithEventsCollection Implementation

        protected override void MakeReadOnly( bool isReadOnly )
        {
            // This override adds nothing and only defers to the base behaviour.
            base.MakeReadOnly( isReadOnly );
        }

        #endregion WithEventsCollection Implementation

        #endregion Object Model
    }
}
