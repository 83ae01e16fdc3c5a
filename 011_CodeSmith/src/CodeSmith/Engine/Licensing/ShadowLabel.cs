/*
 * A themed label that draws its text with a drop shadow: the CreateLayout override puts the shadow
 * on the renderer that the base OnPaint draws. The shadow is never null, because assigning null
 * substitutes a new default DropShadow. The label subscribes to the shadow's Changed event, so
 * editing the shadow in place repaints the label.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Security.Permissions;
using System.Windows.Forms;
using App.Imaging;

namespace CodeSmith.Engine.Licensing
{
  [Serializable]
  internal sealed class ShadowLabel : ThemeLabel
  {
    private DropShadow _dropShadow;

    public ShadowLabel()
    {
      this.SetStyle(ControlStyles.CacheText | ControlStyles.ResizeRedraw | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.UserPaint | ControlStyles.SupportsTransparentBackColor, true);
      this.BackColor = Color.Empty;
      this.DropShadow = null;
    }

    [Category("Appearance")]
    public DropShadow DropShadow
    {
      get
      {
        return this._dropShadow;
      }
      set
      {
        // Detaching from the old shadow stops its later changes from repainting this label, and
        // stops its event from keeping this label referenced.
        if (this._dropShadow != null)
          this._dropShadow.Changed -= new EventHandler(this.DropShadow_Changed);
        if (value == null)
          value = new DropShadow();
        this._dropShadow = value;
        this._dropShadow.Changed += new EventHandler(this.DropShadow_Changed);
        this.Invalidate();
      }
    }

    protected override CreateParams CreateParams
    {
      [SecurityPermission(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.UnmanagedCode)]
      get
      {
        CreateParams createParams = base.CreateParams;
        // Without a class name, no native label window is created, so all drawing goes through the
        // managed paint path.
        createParams.ClassName = null;
        return createParams;
      }
    }

    internal override TextImageRenderer CreateLayout()
    {
      TextImageRenderer renderer = base.CreateLayout();
      renderer.Shadow = this._dropShadow;
      return renderer;
    }

    private void DropShadow_Changed(object sender, EventArgs e)
    {
      this.Invalidate();
    }

    /// <summary>
    /// The designer asks the shadow itself whether it needs saving, and reset restores the same
    /// instance rather than replacing it.
    /// </summary>
    private bool ShouldSerializeDropShadow()
    {
      return this._dropShadow.method_1();
    }

    private void ResetDropShadow()
    {
      this._dropShadow.Reset();
    }
  }
}
