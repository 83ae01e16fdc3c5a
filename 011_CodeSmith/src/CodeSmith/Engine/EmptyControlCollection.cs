/*
 * Child collection for controls that must stay leaf nodes: both Add and AddAt throw
 * NotSupportedException.
 */
using System;
using System.ComponentModel.Design;
using CodeSmith.Core.Extensions;

namespace CodeSmith.Engine
{
    public class EmptyControlCollection : ControlCollection
    {
        public EmptyControlCollection(Control owner)
            : base(owner)
        {
        }

        public override void Add(Control child)
        {
            // The message names the owner's runtime type, so a DelegateControl owner reports that
            // type name.
            throw new NotSupportedException("Control type ({0}) does not allow children.".FormatWith(Owner.GetType()));
        }

        public override void AddAt(int index, Control child)
        {
            throw new NotSupportedException("Control type ({0}) does not allow children.".FormatWith(Owner.GetType()));
        }
    }
}
