/*
 * Base dialog for editing a SubStyle whose controls depend on a Picture's page settings. EditValue
 * copies the root's page unit, scale and page-to-device scaling only when unit or scale differ
 * from the cached ones, then calls InitializePageDependentControls. It hands the old value to the
 * OldValue setter, shows the dialog, and clears Provider and errors afterwards. Subclasses fill
 * the empty virtual hooks.
 */
namespace TorraNor.Drawing.Styles.Design
{
	using System;
	using System.Drawing;
	using System.Windows.Forms;

	internal class BrushStyleParentForm : SubStyleForm
	{
		protected bool updatingControls;
		protected GraphicsUnit pageUnit;
		protected float pageScale;
		protected Scaling pageToDevice;

		public BrushStyleParentForm()
		{
			InitializeComponent();

			// These starting values mean a first root with any other unit or scale triggers
			// InitializePageDependentControls.
			pageUnit = GraphicsUnit.Display;
			pageScale = 1.0f;
			pageToDevice = Scaling.Identity;
		}

		#region Public methods
		public DialogResult EditValue(IServiceProvider provider, Picture root, SubStyle oldValue)
		{
			Provider = provider;
			if (root != null)
			{
				if (root.PageUnit != this.pageUnit ||
					root.PageScale != this.pageScale)
				{
					this.pageUnit = root.PageUnit;
					this.pageScale = root.PageScale;
					pageToDevice = root.GetPageToDeviceScaling();
					InitializePageDependentControls();
				}
			}

			this.OldValue = oldValue;

			try
			{
				return EditorService.ShowDialog(this);
			}
			finally
			{
				Provider = null;
				ClearErrors();
			}
		}

		protected virtual void InitializePageDependentControls()
		{
		}

		protected virtual SubStyle OldValue
		{
			set
			{
			}
		}

		protected virtual void ClearErrors()
		{
		}
		#endregion

		#region EventHandlers
		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			UpdateControls();
		}

		/// <summary>
		/// The flag keeps UpdateControlsCore from re-entering while it is already running.
		/// </summary>
		protected void UpdateControls()
		{
			if (updatingControls)
				return;

			updatingControls = true;
			UpdateControlsCore();
			updatingControls = false;
		}

		protected virtual void UpdateControlsCore()
		{
		}
		#endregion

		private void InitializeComponent()
		{
		}
	}
}
