/*
 * Acts as the property grid for one property at a time so editor tests can run UITypeEditors as
 * the user would. Grid gives the editor its context, editor service and change service; Edit calls
 * the editor and sets back a changed value, and ShowDialog shows each dialog modally and runs the
 * next queued step inside it once the dialog idles. Steps must be queued in the order the dialogs
 * open, and Edit asserts that all were used. The other helpers reach a dialog's non-public
 * controls by field name to type, pick colours and press buttons, and Shows checks a pixel of a
 * picture on the screen.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing;
using System.Drawing.Design;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using System.Threading;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using Xunit;

using TorraNor.Drawing.Styles;
using TorraNor.Drawing.Styles.Design;
using TorraNor.Drawing.Styles.Design.ColorEditing;

namespace TorraNor.Drawing.Tests
{
	/// <summary>
	/// The property grid's part in the editor tests: a context and editor service per property, and the
	/// user's moves inside the dialogs (typing, picking a colour, pressing a button).
	/// </summary>
	public partial class EditorTests
	{
		/// <summary>
		/// The grid's side of one property: context, component change service (counting the changes) and
		/// editor service, whose ShowDialog shows the form modally and runs the next step in it.
		/// </summary>
		sealed class Grid : ITypeDescriptorContext, IWindowsFormsEditorService, IComponentChangeService
		{
			public readonly object Component;
			public readonly PropertyDescriptor Property;
			public readonly Container Components = new Container();
			public int Changes;
			readonly Queue<Action<Form>> steps;
			readonly object host;

			public Grid(object component, string property, Picture root, params Action<Form>[] steps)
			{
				Component = component;
				Property = TypeDescriptor.GetProperties(component)[property];
				// Null when there is no root, so a request for IDesignerHost gets null.
				host = root == null ? null : new RootHost(root).GetTransparentProxy();
				this.steps = new Queue<Action<Form>>(steps);
			}

			/// <summary>Edits as the grid does: a value other than the old one is set back.</summary>
			public object Edit()
			{
				object old = Property.GetValue(Component);
				object value = ((UITypeEditor)Property.GetEditor(typeof(UITypeEditor))).EditValue(this, this, old);
				// Compared by reference, so an editor that hands back the very object it got
				// causes no set.
				if (value != old)
					Property.SetValue(Component, value);
				// Every queued step must have been run by a dialog.
				Assert.Empty(steps);
				return value;
			}

			public DialogResult ShowDialog(Form form)
			{
				// Dequeue throws if more dialogs open than steps were given.
				Action<Form> step = steps.Dequeue();
				Thread thread = Thread.CurrentThread;
				Exception error = null;
				bool closing = false;
				// Only the first error is kept; ThreadException catches exceptions thrown by
				// handlers in the dialog's message loop.
				ThreadExceptionEventHandler caught = (s, e) => error = error ?? e.Exception;
				FormClosingEventHandler close = (s, e) => closing = !e.Cancel;
				EventHandler idle = null;
				// Runs on the dialog's first idle on this thread and detaches itself first, so
				// each step runs once.
				idle = delegate
				{
					if (Thread.CurrentThread != thread)
						return;
					Application.Idle -= idle;
					try { step(form); }
					catch (Exception e) { error = error ?? e; }
					// A step that leaves the dialog open makes it abort with an error, so
					// ShowDialog returns.
					if (form.DialogResult == DialogResult.None && !closing)
					{
						error = error ?? new InvalidOperationException(form.Text + " was left open");
						form.DialogResult = DialogResult.Abort;
					}
				};
				Application.ThreadException += caught;
				Application.Idle += idle;
				form.FormClosing += close;
				try
				{
					DialogResult result = form.ShowDialog();
					if (error != null)
						ExceptionDispatchInfo.Capture(error).Throw();
					return result;
				}
				finally
				{
					// Detached even on error, so a later dialog does not run this step or record
					// its errors.
					Application.ThreadException -= caught;
					Application.Idle -= idle;
					form.FormClosing -= close;
				}
			}

			/// <summary>
			/// Answers the editor and change services with this Grid and IDesignerHost with the
			/// root proxy; every other service is null.
			/// </summary>
			public object GetService(Type type) { return type == typeof(IWindowsFormsEditorService) || type == typeof(IComponentChangeService) ? this : type == typeof(IDesignerHost) ? host : null; }
			IContainer ITypeDescriptorContext.Container { get { return Components; } }
			object ITypeDescriptorContext.Instance { get { return Component; } }
			PropertyDescriptor ITypeDescriptorContext.PropertyDescriptor { get { return Property; } }
			// as Mono's PropertyGrid answers
			public bool OnComponentChanging() { return false; }
			public void OnComponentChanged() { }
			public void OnComponentChanging(object component, MemberDescriptor member) { }
			/// <summary>
			/// Counts only changes to this component's own property.
			/// </summary>
			public void OnComponentChanged(object component, MemberDescriptor member, object oldValue, object newValue) { if (component == Component && member == Property) Changes++; }
			public event ComponentEventHandler ComponentAdded, ComponentAdding, ComponentRemoved, ComponentRemoving;
			public event ComponentChangedEventHandler ComponentChanged;
			public event ComponentChangingEventHandler ComponentChanging;
			public event ComponentRenameEventHandler ComponentRename;
			public void CloseDropDown() { }
			public void DropDownControl(Control control) { }
		}

		/// <summary>An IDesignerHost that knows only its RootComponent, all the editors ask of it.</summary>
		sealed class RootHost : RealProxy
		{
			readonly Picture root;
			public RootHost(Picture root) : base(typeof(IDesignerHost)) { this.root = root; }
			public override IMessage Invoke(IMessage message)
			{
				IMethodCallMessage call = (IMethodCallMessage)message;
				// The RootComponent getter returns the root; every other call returns null.
				return new ReturnMessage(call.MethodName == "get_RootComponent" ? root : null, null, 0, call.LogicalCallContext, call);
			}
		}

		static T Get<T>(object owner, string field)
		{
			Type t = owner.GetType();
			// Walks up the base types until one declares the field; if none does, t becomes null
			// and the lookup throws.
			while (t.GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly) == null)
				t = t.BaseType;
			return (T)t.GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly).GetValue(owner);
		}

		static void Press(Control owner, string button) { Get<Button>(owner, button).PerformClick(); }
		static void Ok(Form form) { Press(form, "okButton"); }
		static void Choose(Control owner, string enumBox, object value) { Get<EnumComboBox>(owner, enumBox).Value = value; }

		/// <summary>Types text into a box and leaves it, which validates it.</summary>
		static void Type(Control owner, string box, string text)
		{
			Control control = Get<Control>(owner, box);
			control.Text = text;
			// Raises Validating directly with an uncancelled event, as leaving the box would.
			typeof(Control).GetMethod("OnValidating", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(control, new object[] { new CancelEventArgs() });
		}

		/// <summary>What choosing a colour in the button's ColorDialog does.</summary>
		static void Pick(Control owner, string colorButton, Color color)
		{
			ColorButton button = Get<ColorButton>(owner, colorButton);
			button.SelectedColor = color;
			button.ColorSelected = true;
			// Sets both properties, then raises the change notification as the dialog's choice
			// would.
			typeof(ColorButton).GetMethod("OnSelectedColorChanged", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(button, new object[] { EventArgs.Empty });
		}

		/// <summary>
		/// A 100 by 50 rectangle at (20,20); its centre (70,45) is the pixel Shows checks by
		/// default.
		/// </summary>
		static RectangleShape Box(PenStyle pen = null) { return new RectangleShape(new RectangleF(20, 20, 100, 50)) { PenStyle = pen }; }

		static Picture PictureOf(Element element, params Style[] styles)
		{
			Picture picture = new Picture();
			picture.Elements.Add(element);
			foreach (Style style in styles)
				picture.StyleDefinitions.Add(style);
			return picture;
		}

		/// <summary>Checks a pixel of the picture, as a Canvas shows it on the screen.</summary>
		static void Shows(Picture picture, Color expected, int x = 70, int y = 45)
		{
			// A 160 by 100 form at (600,40) with a Canvas filling it; eight DoEvents passes 15 ms
			// apart let it paint before the screen is copied, so the form must be visible and
			// uncovered.
			using (Form form = new Form { StartPosition = FormStartPosition.Manual, Location = new Point(600, 40), ClientSize = new Size(160, 100) })
			using (Bitmap shot = new Bitmap(160, 100))
			{
				Canvas canvas = new Canvas { Dock = DockStyle.Fill, Picture = picture };
				form.Controls.Add(canvas);
				form.Show();
				for (int i = 0; i < 8; i++, Thread.Sleep(15))
					Application.DoEvents();
				using (Graphics g = Graphics.FromImage(shot))
					g.CopyFromScreen(canvas.PointToScreen(Point.Empty), Point.Empty, shot.Size);
				// The picture is detached from the canvas before the form is disposed.
				canvas.Picture = null;
				Is(expected, shot.GetPixel(x, y));
			}
		}

		/// <summary>
		/// Compares ARGB values, so a named colour equals an unnamed one of the same value.
		/// </summary>
		static void Is(Color expected, Color actual) { Assert.True(expected.ToArgb() == actual.ToArgb(), "expected " + expected + ", was " + actual); }
	}
}
