using System.Collections.ObjectModel;

namespace CodeSmith.Engine
{
    /// <summary>
    /// The child controls of one control, in render order.
    /// </summary>
    public class ControlCollection : Collection<Control>
    {
        public ControlCollection(Control owner)
        {
            Owner = owner;
        }

        public Control Owner { get; private set; }

        public virtual void Add(Control child)
        {
            base.Add(child);
        }

        public virtual void AddAt(int index, Control child)
        {
            Insert(index, child);
        }
    }
}
