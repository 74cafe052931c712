// A stand-in for the selection service of Visual Studio's forms designer host. It keeps the
// selection in the design surface's own service and, where Mono's differs from Visual Studio's, does
// as Visual Studio's does: it holds SelectionChanged back while a designer transaction is open,
// raising it once when the last one closes (so a designer that deletes the selected components in a
// transaction does not see its selection change midway), and it reads a Primary selection as a click
// (Mono's adds the component to the selection). Not part of the library.

using System;
using System.Collections;
using System.ComponentModel.Design;

namespace TorraNor.Drawing.Example
{
	/// <summary>
	/// The selection, with SelectionChanged deferred to the end of the designer transaction.
	/// </summary>
	public class SelectionService : ISelectionService
	{
		readonly ISelectionService inner;
		readonly IDesignerHost host;
		bool changed;

		/// <summary>
		/// Wraps the surface's selection service.
		/// </summary>
		public SelectionService(ISelectionService inner, IDesignerHost host)
		{
			this.inner = inner;
			this.host = host;
			inner.SelectionChanging += delegate(object sender, EventArgs e)
			{
				EventHandler handler = SelectionChanging;
				if (handler != null)
					handler(this, e);
			};
			inner.SelectionChanged += delegate
			{
				if (host.InTransaction)
					changed = true;
				else
					OnSelectionChanged();
			};
			host.TransactionClosed += delegate(object sender, DesignerTransactionCloseEventArgs e)
			{
				if (e.LastTransaction && changed)
					OnSelectionChanged();
			};
		}

		public event EventHandler SelectionChanging;

		public event EventHandler SelectionChanged;

		public object PrimarySelection
		{
			get { return inner.PrimarySelection; }
		}

		public int SelectionCount
		{
			get { return inner.SelectionCount; }
		}

		public bool GetComponentSelected(object component)
		{
			return inner.GetComponentSelected(component);
		}

		public ICollection GetSelectedComponents()
		{
			return inner.GetSelectedComponents();
		}

		public void SetSelectedComponents(ICollection components)
		{
			inner.SetSelectedComponents(components);
		}

		/// <summary>
		/// Selects as Visual Studio does: without Toggle, Add, Remove or Replace the selection type is
		/// a click (Auto), whatever Primary, MouseDown or MouseUp it carries: Ctrl toggles, Shift adds,
		/// a click on a selected component makes it primary, on another replaces the selection.
		/// </summary>
		public void SetSelectedComponents(ICollection components, SelectionTypes selectionType)
		{
			const SelectionTypes explicitTypes = SelectionTypes.Toggle | SelectionTypes.Add
				| SelectionTypes.Remove | SelectionTypes.Replace;
			if ((selectionType & explicitTypes) == 0)
				selectionType = SelectionTypes.Auto;
			inner.SetSelectedComponents(components, selectionType);
		}

		void OnSelectionChanged()
		{
			changed = false;
			EventHandler handler = SelectionChanged;
			if (handler != null)
				handler(this, EventArgs.Empty);
		}
	}
}
