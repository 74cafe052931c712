namespace TorraNor.Drawing.Styles.Design
{
	using System;
	using System.Windows.Forms;
	using System.Windows.Forms.Design;

	/// <summary>
	/// Base of the modal dialogs that edit a SubStyle from a property grid.
	/// </summary>
	internal class SubStyleForm : Form
	{
		/// <summary>
		/// Assigned by derived forms while they are in use.
		/// </summary>
		private IServiceProvider provider;

		public SubStyleForm()
		{
		}

		/// <summary>
		/// The services of the property being edited; set while the dialog is in use.
		/// </summary>
		protected IServiceProvider Provider
		{
			get { return provider; }
			set { provider = value; }
		}

		/// <summary>
		/// The editor service of the Provider, which shows this form and its sub-dialogs.
		/// </summary>
		internal IWindowsFormsEditorService EditorService
		{
			get
			{
				// Null when there is no provider or the provider lacks the service.
				if (provider == null)
					return null;
				return (IWindowsFormsEditorService)provider.GetService(typeof(IWindowsFormsEditorService));
			}
		}

		/// <summary>
		/// Starts each showing with no DialogResult, so that a reused dialog closed by its window
		/// reports Cancel (Mono's ShowDialog keeps the result of the last showing).
		/// </summary>
		protected override void OnVisibleChanged(EventArgs e)
		{
			// The reset comes before the base call, so VisibleChanged handlers already see None.
			if (Visible)
				DialogResult = DialogResult.None;
			base.OnVisibleChanged(e);
		}
	}
}
