/*
 * Finds the Picture being designed by asking the provider for the designer host and taking its
 * root component; any missing step yields null.
 */
namespace TorraNor.Drawing.Styles.Design
{
	using System;
	using System.ComponentModel.Design;
	using System.Windows.Forms;

	public abstract class 
		BrushStyleParentEditor : SubStyleEditor
	{
		protected Picture GetRootPicture(IServiceProvider provider)
		{
			if (provider == null)
				return null;

			IDesignerHost host = (IDesignerHost)provider.GetService(typeof(IDesignerHost));
			if (host == null)
				return null;

			return host.RootComponent as Picture;
		}
	}
}
