using System.ComponentModel;
using System.IO;

namespace CodeSmith.Engine
{
    /// <summary>
    /// A part of a template's output. A control renders its child controls in order; a template
    /// builds its children (the DelegateControl that runs its render method) in
    /// CreateChildControls.
    /// </summary>
    public class Control
    {
        private ControlCollection _controls;

        /// <summary>
        /// Created on first use through CreateControlCollection, so a control type can limit its
        /// children. Not one of a template's properties: the property grid leaves it out.
        /// </summary>
        [Browsable(false)]
        public ControlCollection Controls
        {
            get
            {
                if (_controls == null)
                    _controls = CreateControlCollection();

                return _controls;
            }
        }

        protected virtual ControlCollection CreateControlCollection()
        {
            return new ControlCollection(this);
        }

        public virtual void Render(TextWriter writer)
        {
            RenderChildren(writer);
        }

        protected void RenderChildren(TextWriter writer)
        {
            foreach (Control control in Controls)
                control.Render(writer);
        }
    }
}
