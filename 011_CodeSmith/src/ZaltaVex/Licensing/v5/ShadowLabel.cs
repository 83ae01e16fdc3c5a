/*
 * A label that draws a drop shadow along with its text and image. The DropShadow property is never
 * left null: assigning null creates a new DropShadow instead. The label subscribes to the current
 * shadow's Changed event, so any edit to the shadow repaints the control. The renderer that the
 * base class builds in GetPainter is given that shadow before it draws.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;
using System.Security.Permissions;

namespace ZaltaVex.Licensing.v5
{
	[Serializable]
	internal sealed class ShadowLabel : ThemeLabel
	{
		private DropShadow _dropShadow;
		
		public ShadowLabel()
		{
            SetStyle(
				ControlStyles.UserPaint |
				ControlStyles.ResizeRedraw | 
				ControlStyles.SupportsTransparentBackColor |
				ControlStyles.AllPaintingInWmPaint |
				ControlStyles.CacheText |
				ControlStyles.OptimizedDoubleBuffer, true);

			// The base BackColor setter turns Color.Empty into Color.Transparent, so the label
			// starts transparent.
			base.BackColor = Color.Empty;
			
			// Going through the property setter makes a default DropShadow and hooks its Changed
			// event.
			this.DropShadow = null;
		}

		#region Properties

		[Category("Appearance")]
		public DropShadow DropShadow
		{
			get { return _dropShadow; }
			set { 
				// The handler is removed from the old shadow so that later edits to it no longer
				// repaint this label.
				if(this._dropShadow != null)
				{
					this._dropShadow.Changed -= new EventHandler(this._dropShadow_Changed);
				}

				if (value == null) {
                    value = new DropShadow();
                }
				
				this._dropShadow = value;
				this._dropShadow.Changed += new EventHandler(this._dropShadow_Changed);
				this.Invalidate();
			}
		}

		protected override CreateParams CreateParams
		{
			[SecurityPermissionAttribute(SecurityAction.LinkDemand, UnmanagedCode=true)]
			get
			{
				CreateParams baseParams = base.CreateParams;
				baseParams.ClassName = null;
				return baseParams;
			}
		}
		#endregion

		#region Overrides

		internal override TextImageRenderer GetPainter()
		{
			TextImageRenderer painter = base.GetPainter();
			painter.Shadow = this._dropShadow;
			return painter;
		}
		#endregion

		private void _dropShadow_Changed(object sender, EventArgs e)
		{
			this.Invalidate();
		}

		private bool ShouldSerializeDropShadow()
		{
			return this._dropShadow.ShouldSerialize();
		}
		
		private void ResetDropShadow()
		{
			this._dropShadow.Reset();
		}
	}
}
