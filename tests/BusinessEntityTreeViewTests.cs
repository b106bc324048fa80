/*
 * xUnit tests that drive BusinessEntityTreeView inside a form, against a FilePortal over
 * portal.xml in the test output folder. Show sets every property before showing the form, so the
 * tree is built from them. Find walks node texts by backslash-separated paths, and Raise calls
 * protected On… methods by reflection to stand in for real double-clicks and mouse presses. xUnit
 * makes a new instance per test and disposes it afterwards, so each test gets a fresh form.
 */
using System;
using System.Collections;
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using SelsaRo.AIF.MOM.MOMIntegrationPortal;
using Xunit;

namespace SelsaRo.AIF.MOM.BusinessEntityTreeView.Tests
{
	public class BusinessEntityTreeViewTests : IDisposable
	{
		private Form form = new Form();

		public void Dispose()
		{
			form.Dispose();
		}

		/// <summary>
		/// Shows the control in a form, as a caller does, so that its Load event builds the tree.
		/// </summary>
		private BusinessEntityTreeView Show(bool ib, int displayMode = 2, EntityTagFilterConditions filter = null, BusinessEntity selected = null)
		{
			BusinessEntityTreeView view = new BusinessEntityTreeView();
			view.MOMPortal = new FilePortal(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "portal.xml"));
			view.IsIB = ib;
			view.DisplayMode = displayMode;
			view.EntityTagFilter = filter;
			view.SelectedItem = selected;
			view.Size = new Size(300, 400);
			form.Controls.Add(view);
			form.Show();
			// DoEvents drains the window messages queued by Show before the test reads the tree.
			Application.DoEvents();
			return view;
		}

		private static TreeView Tree(BusinessEntityTreeView view)
		{
			// This assumes the inner TreeView is the control's first child control.
			return (TreeView)view.Controls[0];
		}

		private static TreeNode Find(BusinessEntityTreeView view, string path)
		{
			TreeNodeCollection nodes = Tree(view).Nodes;
			TreeNode node = null;
			foreach (string text in path.Split('\\'))
			{
				// Single fails the test when a level has no child with that text, or more than
				// one. For example, ERP\Sales\Orders is matched as three texts, from the roots
				// down.
				node = nodes.Cast<TreeNode>().Single(n => n.Text == text);
				nodes = node.Nodes;
			}
			return node;
		}

		private static string Texts(TreeNodeCollection nodes)
		{
			// Texts are joined in tree order, so an empty collection gives "", which is what the
			// DisplayMode 5 and filter cases expect.
			return string.Join(",", nodes.Cast<TreeNode>().Select(n => n.Text));
		}

		private static BusinessEntity Entity(int appSys, int appType, int appTag, int msgType)
		{
			BusinessEntity entity = new BusinessEntity();
			entity.AppSys.ID = appSys;
			entity.AppType.ID = appType;
			entity.AppTag.ID = appTag;
			entity.MsgType.ID = msgType;
			return entity;
		}

		private static void Raise(Control control, string method, EventArgs e)
		{
			// The named protected method is invoked as if Windows had raised the event. A wrong
			// name makes GetMethod return null, and the call then ends in a
			// NullReferenceException.
			control.GetType().GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(control, new object[] { e });
		}

		[Fact]
		public void NewControlHasTheImageListAndTheTreeFillsItAfterAResize()
		{
			BusinessEntityTreeView view = new BusinessEntityTreeView();
			// This runs on a control never added to a form, so the ten images and the
			// size-following must hold without Load.
			Assert.Equal(10, Tree(view).ImageList.Images.Count);
			view.Size = new Size(200, 150);
			Assert.Equal(new Size(200, 150), Tree(view).Size);
		}

		[Fact]
		public void LoadShowsSystemsNestedSubsystemsAndTheirEventsAndInterfaces()
		{
			BusinessEntityTreeView view = Show(false);
			Assert.Equal("ERP,MES,WMS", Texts(Tree(view).Nodes));
			Assert.Equal("Finance,Sales", Texts(Find(view, "ERP").Nodes));
			Assert.Equal("Orders,事件,服务接口", Texts(Find(view, "ERP\\Sales").Nodes));
			Assert.Equal("Order placed", Texts(Find(view, "ERP\\Sales\\Orders\\事件").Nodes));
			Assert.Equal("Create order", Texts(Find(view, "ERP\\Sales\\Orders\\服务接口").Nodes));
			// Expected image indices in path order: 0 for the system root, 2 for the subsystem, 3
			// for the 事件 group and 4 for its entry, 7 for the 服务接口 group and 8 for its entry.
			Assert.Equal(new[] { 0, 2, 3, 4, 7, 8 }, new[] { "ERP", "ERP\\Finance", "ERP\\Finance\\事件", "ERP\\Finance\\事件\\Invoice created",
				"ERP\\Finance\\服务接口", "ERP\\Finance\\服务接口\\Post invoice" }.Select(p => Find(view, p).ImageIndex));
		}

		[Fact]
		public void IBModeBuildsTheTreeFromIBEntitiesAndAnInterfaceGetsItsSchema()
		{
			BusinessEntityTreeView view = Show(true);
			Assert.Equal("ERP gateway,MES gateway", Texts(Tree(view).Nodes));
			Assert.Equal(9, Find(view, "ERP gateway").ImageIndex);
			// Setting SelectedNode in code still fires the TreeView's AfterSelect, which is how
			// SelectedItem gets filled here without a click.
			Tree(view).SelectedNode = Find(view, "ERP gateway\\Sales\\Orders\\服务接口\\Create order");
			Assert.Equal("ERP_IB", view.SelectedItem.AppSys.Code);
			Assert.Equal("ORD_PLACED", view.SelectedItem.MsgType.Code);
			// In IB mode a 服务接口 entry is expected to carry its schema in ESBSDL. Outside IB mode
			// that field stays null, as the selection test shows.
			Assert.Equal("<Order><No/></Order>", view.SelectedItem.ESBSDL);
		}

		[Theory]
		[InlineData(0, "事件")]
		[InlineData(1, "服务接口")]
		[InlineData(2, "事件,服务接口")]
		[InlineData(5, "")]
		public void DisplayModeChoosesTheGroups(int displayMode, string groups)
		{
			// Mode 0 keeps only the 事件 group, mode 1 only 服务接口, and mode 2 both. Any other value,
			// such as 5, leaves the subsystem with no group nodes.
			BusinessEntityTreeView view = Show(false, displayMode);
			Assert.Equal(groups, Texts(Find(view, "ERP\\Finance").Nodes));
		}

		[Theory]
		[InlineData("FIN", null, null, "ERP")]
		[InlineData(" ", "", null, "ERP,MES,WMS")]
		[InlineData("FIN", "INV_CREATED", "POST_INV", "ERP")]
		[InlineData("FIN", "BATCH_DONE", null, "")]
		[InlineData(null, "INV_CREATED", null, "")]
		[InlineData("SAL", null, "POST_INV", "")]
		public void TagFilterShowsOnlySystemsMatchingEverySetCondition(string appType, string msgType, string appTag, string shown)
		{
			// The conditions are passed in the order appType, msgType, appTag. FIN alone, or FIN
			// with INV_CREATED and POST_INV, keeps ERP, while FIN with BATCH_DONE keeps nothing. A
			// blank " " and "" keep all three systems, but INV_CREATED without an app type keeps
			// none.
			BusinessEntityTreeView view = Show(false, 2, new EntityTagFilterConditions(appType, msgType, appTag));
			Assert.Equal(shown, Texts(Tree(view).Nodes));
		}

		[Fact]
		public void SelectingANodeFillsSelectedItemAndRaisesAfterSelect()
		{
			BusinessEntityTreeView view = Show(false);
			int raised = 0;
			view.AfterSelect += delegate { raised++; };
			Tree(view).SelectedNode = Find(view, "ERP\\Sales\\Orders");
			Assert.Equal(new object[] { 12, "Orders", "ORD" }, new object[] { view.SelectedItem.AppType.ID, view.SelectedItem.AppType.Value, view.SelectedItem.AppType.Code });
			Tree(view).SelectedNode = Find(view, "ERP\\Finance\\服务接口\\Post invoice");
			// A 服务接口 entry fills AppTag (200, POST_INV) and also its MsgType (100, INV_CREATED),
			// but ESBSDL stays null. The 事件 entry next fills MsgType and the schema, and leaves
			// AppTag.ID at 0.
			Assert.Equal(new object[] { 10, 200, "POST_INV", 100, "INV_CREATED", null }, new object[] { view.SelectedItem.AppType.ID,
				view.SelectedItem.AppTag.ID, view.SelectedItem.AppTag.Code, view.SelectedItem.MsgType.ID, view.SelectedItem.MsgType.Code, view.SelectedItem.ESBSDL });
			Tree(view).SelectedNode = Find(view, "ERP\\Finance\\事件\\Invoice created");
			Assert.Equal(new object[] { 0, 100, "Invoice created", "<Invoice><No/><Amount/></Invoice>" }, new object[] { view.SelectedItem.AppTag.ID,
				view.SelectedItem.MsgType.ID, view.SelectedItem.MsgType.Value, view.SelectedItem.ESBSDL });
			Tree(view).SelectedNode = Find(view, "ERP");
			Assert.Equal(new object[] { 1, "ERP", "ERP" }, new object[] { view.SelectedItem.AppSys.ID, view.SelectedItem.AppSys.Value, view.SelectedItem.AppSys.Code });
			// Five nodes are selected but only four events are expected. Selecting the 服务接口 group
			// node neither replaces SelectedItem nor raises AfterSelect.
			BusinessEntity before = view.SelectedItem;
			Tree(view).SelectedNode = Find(view, "ERP\\Finance\\服务接口");
			Assert.Same(before, view.SelectedItem);
			Assert.Equal(4, raised);
		}

		/// <summary>
		/// Load is expected to select a preset entity by its deepest non-zero ID. AppType alone
		/// selects the subsystem, a MsgType selects the 事件 entry, and an AppTag selects the 服务接口
		/// entry even when a MsgType is also set. Either way, AppSys.Value comes back filled from
		/// the tree.
		/// </summary>
		[Theory]
		[InlineData(12, 0, 0, "ERP\\Sales\\Orders")]
		[InlineData(12, 0, 101, "ERP\\Sales\\Orders\\事件\\Order placed")]
		[InlineData(10, 200, 0, "ERP\\Finance\\服务接口\\Post invoice")]
		[InlineData(10, 200, 100, "ERP\\Finance\\服务接口\\Post invoice")]
		public void APresetSelectedItemIsFoundAndSelectedOnLoad(int appType, int appTag, int msgType, string path)
		{
			BusinessEntityTreeView view = Show(false, 2, null, Entity(1, appType, appTag, msgType));
			Assert.Equal(path, Tree(view).SelectedNode.FullPath);
			Assert.Equal("ERP", view.SelectedItem.AppSys.Value);
		}

		[Fact]
		public void ResetWithAnotherSelectedItemSelectsTheNodeInTheNewTree()
		{
			BusinessEntityTreeView view = Show(false, 2, null, Entity(1, 10, 0, 100));
			Assert.Equal("ERP\\Finance\\事件\\Invoice created", Tree(view).SelectedNode.FullPath);
			// The new entity carries only IDs 1 and 11. Reset must rebuild the tree and reselect
			// from it, and the Same check proves the selected node belongs to the live TreeView
			// rather than a discarded one.
			view.SelectedItem = Entity(1, 11, 0, 0);
			view.Reset();
			Assert.Same(Tree(view), Tree(view).SelectedNode.TreeView);
			Assert.Equal("ERP\\Sales", Tree(view).SelectedNode.FullPath);
			Assert.Equal("SAL", view.SelectedItem.AppType.Code);
		}

		[Fact]
		public void DoubleClickOnAnEventRefreshesSelectedItemAndRaisesNodeDoubleClick()
		{
			BusinessEntityTreeView view = Show(false);
			int raised = 0;
			view.NodeDoubleClick += delegate { raised++; };
			// Both controls count into the same counter. This one's filter matches nothing, so it
			// has no nodes, and its double-click must not raise.
			BusinessEntityTreeView empty = Show(false, 2, new EntityTagFilterConditions("NONE", null, null));
			empty.NodeDoubleClick += delegate { raised++; };
			Raise(Tree(empty), "OnDoubleClick", EventArgs.Empty);
			Tree(view).SelectedNode = Find(view, "ERP\\Finance\\事件\\Invoice created");
			view.SelectedItem = null;
			// SelectedItem was cleared just before, so the double-click on the 事件 entry must both
			// raise and rebuild SelectedItem from the node.
			Raise(Tree(view), "OnDoubleClick", EventArgs.Empty);
			Assert.Equal(1, raised);
			Assert.Equal("INV_CREATED", view.SelectedItem.MsgType.Code);
			Tree(view).SelectedNode = Find(view, "ERP\\Finance");
			// A double-click on a subsystem node raises nothing, which leaves the count at 1.
			Raise(Tree(view), "OnDoubleClick", EventArgs.Empty);
			Assert.Equal(1, raised);
		}

		[Theory]
		[InlineData(true, true, "ERP gateway\\Finance\\事件\\Invoice created", true)]
		[InlineData(true, true, "ERP gateway\\Finance\\服务接口\\Post invoice", true)]
		[InlineData(true, true, "ERP gateway\\Finance", false)]
		[InlineData(false, true, "ERP\\Finance\\事件\\Invoice created", false)]
		[InlineData(true, false, "ERP gateway\\Finance\\事件\\Invoice created", false)]
		public void PressingStartsADragOnlyOnIBEventsAndInterfacesWithAllowDrop(bool ib, bool allowDrop, string path, bool starts)
		{
			BusinessEntityTreeView view = Show(ib);
			view.AllowDrop = allowDrop;
			TreeNode node = Find(view, path);
			// The node is scrolled into view and messages are drained so that Bounds holds
			// on-screen coordinates; the press then lands 2 pixels inside the node's top-left
			// corner.
			node.EnsureVisible();
			Application.DoEvents();
			FieldInfo mouseDown = typeof(BusinessEntityTreeView).GetField("mouseDown", BindingFlags.NonPublic | BindingFlags.Instance);
			Raise(Tree(view), "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, node.Bounds.X + 2, node.Bounds.Y + 2, 0));
			// mouseDown is a private field read by reflection. It must turn true only for a left
			// press on an IB 事件 or 服务接口 entry while AllowDrop is on, that press must also select
			// the entity, and MouseUp must clear the field in every case.
			Assert.Equal(starts, (bool)mouseDown.GetValue(view));
			if (starts)
			{
				Assert.Contains(node.Text, new[] { view.SelectedItem.MsgType.Value, view.SelectedItem.AppTag.Value });
			}
			Raise(Tree(view), "OnMouseUp", new MouseEventArgs(MouseButtons.Left, 1, node.Bounds.X + 2, node.Bounds.Y + 2, 0));
			Assert.False((bool)mouseDown.GetValue(view));
		}

		[Fact]
		public void APortalErrorIsShownInAMessageBoxAndThrown()
		{
			BusinessEntityTreeView view = new BusinessEntityTreeView();
			view.MOMPortal = new FilePortal(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "missing.xml"));
			int closed = 0;
			// Init is expected to open a modal form that blocks. A WinForms timer still ticks
			// inside that form's message loop, closes every open form except the test's own, and
			// counts them, so a count of 1 means exactly one appeared.
			Timer timer = new Timer();
			timer.Interval = 200;
			timer.Tick += delegate
			{
				foreach (Form open in Application.OpenForms.Cast<Form>().Where(f => f != form).ToArray())
				{
					open.Close();
					closed++;
				}
			};
			timer.Start();
			// Assert.Throws matches the exact type, so Init must throw System.Exception itself.
			// The message must equal the portal's GetAppSystems error, which names the missing
			// file.
			Exception e = Assert.Throws<Exception>(() => view.Init());
			timer.Stop();
			Assert.Equal(view.MOMPortal.GetError("GetAppSystems"), e.Message);
			Assert.Contains("missing.xml", e.Message);
			Assert.Equal(1, closed);
		}

		[Fact]
		public void CommonHelpersReturnNullForMissingLinksAndFindRowsByKey()
		{
			// A null node, a tag of another type, a group tag holding null, and a tag holding a
			// non-DataRow each give null.
			Assert.Null(Common.GetNodeTagObject(null));
			Assert.Null(Common.GetNodeTagObject(new TreeNode { Tag = "other" }));
			Assert.Null(Common.GetRealNodeTagObject(new TreeNode { Tag = new TreeNodeTagInfo(TreeNodeType.MsgTypeGroup, new CommonNodeTag(null)) }));
			Assert.Null(Common.GetRealNodeTagObject(new TreeNode { Tag = new TreeNodeTagInfo(TreeNodeType.AppSys, new CommonNodeTag("not a row")) }));
			Assert.Null(Common.DataRowToHashtable(null));
			DataTable table = new DataTable();
			table.Columns.Add("ID", typeof(int));
			table.Columns.Add("FriendName", typeof(string));
			table.PrimaryKey = new[] { table.Columns[0] };
			// Lookup is by primary-key value, and a miss gives null, both on an empty table and
			// for an absent key such as 3.
			Assert.Null(Common.FilteRowForDataTable(1, table));
			table.Rows.Add(1, null);
			table.Rows.Add(2, "Two");
			Hashtable row = Common.DataRowToHashtable(Common.FilteRowForDataTable(2, table));
			Assert.Equal("Two", row["FriendName"]);
			// A null column value stays DBNull.Value in the Hashtable; it is not turned into null.
			Assert.Equal(DBNull.Value, Common.DataRowToHashtable(table.Rows[0])["FriendName"]);
			Assert.Null(Common.FilteRowForDataTable(3, table));
		}
	}
}
