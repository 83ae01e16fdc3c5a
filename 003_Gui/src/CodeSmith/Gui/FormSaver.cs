/*
 * Remembers a form's position, size and window state in XML-serializable properties and puts them
 * back on the next open. AttachForm applies the stored values through RestoreSettings before
 * subscribing to Move and Resize, after which the handlers keep the properties current. The
 * two-argument constructor subscribes without restoring anything.
 */
using System;
using System.Xml.Serialization;
using System.Windows.Forms;

namespace CodeSmith.Gui
{
		/// <summary>
		/// stores form size and position for restoration after next open
		/// </summary>
		public class FormSaver
		{
				#region Form Scope Variables
				private string _key = string.Empty;
				private Form _form = null;
				private int _top = 0;
				private int _left = 0;
				private int _height = 0;
				private int _width = 0;
				private int _window_state = 0;
				#endregion

				#region Constructors

				public FormSaver()
				{
				}

				public FormSaver(string key, Form form)
				{
						_key = key;
						_form = form;
						_form.Move += new EventHandler(OnMove);
						_form.Resize += new EventHandler(OnResize);
				}
				#endregion

				#region Properties
				[XmlAttribute("key")]
				public string Key
				{
						get { return _key; }
						set { _key = value; }
				}

				[XmlIgnore()]
				public Form Form
				{
						get { return _form; }
				}

				[XmlElement("top")]
				public int Top
				{
						get { return _top; }
						set	{_top = value;}
				}

				[XmlElement("left")]
				public int Left
				{
						get { return _left; }
						set { _left = value; }
				}

				[XmlElement("height")]
				public int Height
				{
						get { return _height; }
						set { _height = value; }
				}

				[XmlElement("width")]
				public int Width
				{
						get { return _width; }
						set { _width = value; }
				}

				[XmlElement("windowState")]
				public int WindowState
				{
						get { return _window_state; }
						set { _window_state = value; }
				}
				#endregion

				public void RestoreSettings()
				{
  
						// All four values zero means nothing was stored, so the form's current
						// bounds and state are captured instead of moving the form.
						if (this.Top == 0 && this.Left == 0 && this.Height == 0 && this.Width == 0)
						{
								this.Top = this.Form.Top;
								this.Left = this.Form.Left;
								this.Height = this.Form.Height;
								this.Width = this.Form.Width;
								this.WindowState = (int)this.Form.WindowState;
								return;
						}
      
						if (this.Top < Screen.GetWorkingArea(this.Form).Top)
						{
								this.Top = Screen.GetWorkingArea(this.Form).Top;
						}

						if (this.Left < Screen.GetWorkingArea(this.Form).Left)
						{
								this.Left = Screen.GetWorkingArea(this.Form).Left;
						}

						// Clamps against the working area's width and height. For example, a
						// working width of 1280, a form width of 800 and Left 600 give Left 480,
						// and a form wider than the area gets Left 0.
						if ( this.Left > Screen.GetWorkingArea(this.Form).Width - this.Width )
						{
								this.Left = (Screen.GetWorkingArea(this.Form).Width - this.Width) < 0 ? 0 : (Screen.GetWorkingArea(this.Form).Width - this.Width);
						}

						if ( this.Top > Screen.GetWorkingArea(this.Form).Height - this.Height)
						{
								this.Top = (Screen.GetWorkingArea(this.Form).Height - this.Height) < 0 ? 0 : (Screen.GetWorkingArea(this.Form).Height - this.Height);
						}

						this.Form.Top = this.Top;
						this.Form.Left = this.Left;
						this.Form.Height = this.Height;
						this.Form.Width = this.Width;
						this.Form.WindowState = (FormWindowState)this.WindowState;

						//the form should never start out minimized
						if (this.Form.WindowState == FormWindowState.Minimized) this.Form.WindowState = FormWindowState.Normal;
				}



				/// <summary>
				/// Restoring before the handlers are attached means the moves RestoreSettings makes
				/// are not recorded back through OnMove and OnResize.
				/// </summary>
				public void AttachForm(Form form)
				{
						this._form = form;
						RestoreSettings();
						_form.Move += new EventHandler(OnMove);
						_form.Resize += new EventHandler(OnResize);
				}

				/// <summary>
				/// The window state is always recorded, but Top and Left only in the Normal state,
				/// so a maximized or minimized form never overwrites the normal bounds that
				/// RestoreSettings later applies.
				/// </summary>
				private void OnMove(object sender, EventArgs e)
				{
						this.WindowState = (int)this.Form.WindowState;
						if(this.Form.WindowState == FormWindowState.Normal)
						{
								this.Top = this.Form.Top;
								this.Left = this.Form.Left;
						}
				}

				/// <summary>
				/// Same rule as OnMove, applied to Height and Width.
				/// </summary>
				private void OnResize(object sender, EventArgs e)
				{
						this.WindowState = (int)this.Form.WindowState;
						if(this.Form.WindowState == FormWindowState.Normal)      
						{
								this.Height = this.Form.Height;
								this.Width = this.Form.Width;
						}
				}
		}
}
