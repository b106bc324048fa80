/*
 * Opens a window with the tree docked on the left and a read-only text box filling the rest, with
 * the tree fed by a FilePortal over the file named by the first argument. IB mode is on only when
 * a second argument is exactly "ib", case-sensitive. Selecting or double-clicking a node shows the
 * control's SelectedItem in the box, and dropping a BusinessEntity on the box shows the dropped
 * one.
 */
using System;
using System.Windows.Forms;
using SelsaRo.AIF.MOM.MOMIntegrationPortal;

namespace SelsaRo.AIF.MOM.BusinessEntityTreeView.Example
{
	/// <summary>
	/// Shows the tree of a portal data file beside the selected or dropped business entity.
	/// Arguments: the data file, and "ib" for IB mode.
	/// </summary>
	public class Program
	{
		[STAThread]
		public static void Main(string[] args)
		{
			Form form = new Form();
			form.Text = "BusinessEntityTreeView";
			form.Width = 640;
			form.Height = 420;
			TextBox text = new TextBox();
			text.Multiline = true;
			text.ReadOnly = true;
			text.Dock = DockStyle.Fill;
			text.AllowDrop = true;
			BusinessEntityTreeView tree = new BusinessEntityTreeView();
			tree.Dock = DockStyle.Left;
			tree.Width = 300;
			tree.MOMPortal = new FilePortal(args[0]);
			tree.IsIB = args.Length > 1 && args[1] == "ib";
			tree.AfterSelect += delegate { text.Text = Describe(tree.SelectedItem); };
			tree.NodeDoubleClick += delegate { text.Text = "Double-clicked\r\n" + Describe(tree.SelectedItem); };
			text.DragEnter += delegate(object sender, DragEventArgs e)
			{
				// Copy is offered only when the drag data holds a BusinessEntity. The drop then
				// happens only for those, so the cast in DragDrop has one to read.
				e.Effect = e.Data.GetDataPresent(typeof(BusinessEntity)) ? DragDropEffects.Copy : DragDropEffects.None;
			};
			text.DragDrop += delegate(object sender, DragEventArgs e)
			{
				text.Text = "Dropped\r\n" + Describe((BusinessEntity)e.Data.GetData(typeof(BusinessEntity)));
			};
			// The text box is added first and the tree second because WinForms docks from the end
			// of the collection backwards. The tree therefore takes its 300 pixels on the left
			// before the box fills what remains.
			form.Controls.Add(text);
			form.Controls.Add(tree);
			Application.Run(form);
		}

		private static string Describe(BusinessEntity entity)
		{
			return string.Format("App system: {0} ({1})\r\nSubsystem: {2} ({3})\r\nInterface: {4} ({5})\r\nMessage type: {6} ({7})\r\nESBSDL: {8}",
				entity.AppSys.Value, entity.AppSys.Code, entity.AppType.Value, entity.AppType.Code,
				entity.AppTag.Value, entity.AppTag.Code, entity.MsgType.Value, entity.MsgType.Code, entity.ESBSDL);
		}
	}
}
