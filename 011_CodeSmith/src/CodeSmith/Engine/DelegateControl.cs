/*
 * Produces output by passing the target writer and the control itself to an assignable
 * RenderMethod delegate; with no delegate set, Render writes nothing. Children are refused through
 * EmptyControlCollection, and enumerating the control yields no items.
 */
#region

using System.Collections;
using System.ComponentModel.Design;
using System.IO;
using System.Security.Permissions;

#endregion

namespace CodeSmith.Engine
{
    public class DelegateControl : Control, IEnumerator
    {
        private RenderMethod _renderMethod;

        public DelegateControl()
        {
        }

        public DelegateControl(RenderMethod renderMethod)
        {
            _renderMethod = renderMethod;
        }

        protected override ControlCollection CreateControlCollection()
        {
            return new EmptyControlCollection(this);
        }

        public RenderMethod RenderMethod
        {
            get { return _renderMethod; }
            set { _renderMethod = value; }
        }

        /// <summary>
        /// The delegate gets this control as its second argument, so it can read the control's own
        /// state while writing.
        /// </summary>
        public override void Render(TextWriter writer)
        {
            if (_renderMethod != null)
            {
                _renderMethod(writer, this);
                return;
            }
        }

        #region IEnumerator

        public void Reset()
        {
        }

        public object Current
        {
            get { return null; }
        }

        /// <summary>
        /// Always false, so a loop over this enumerator ends before Current is read.
        /// </summary>
        public bool MoveNext()
        {
            return false;
        }

        #endregion
    }
}
