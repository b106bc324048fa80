/*
 * Builds a tree of application systems, or of IB entities when IsIB is set, with their subsystems,
 * nested child subsystems, and two groups under each subsystem: message types and service
 * interfaces. Each level is fetched from MOMPortal as a DataSet. Each node's tag holds the row's
 * values. Init clears and rebuilds the whole tree. While it loads, SelectedItem decides which
 * nodes are expanded and which one is preselected, through the shared selectedNode and bSelected
 * fields. Selecting a node rebuilds SelectedItem from that node and its ancestors and raises
 * AfterSelect. An optional EntityTagFilter is marked during loading and decides whether each
 * top-level node is kept.
 */
using System;
using System.Drawing;
using System.Collections;
using System.Windows.Forms;
using SelsaRo.AIF.MOM.MOMIntegrationPortal;
using System.Data;

namespace SelsaRo.AIF.MOM.BusinessEntityTreeView
{
	public class BusinessEntityTreeView : System.Windows.Forms.UserControl
	{
		/// <summary>
		/// Image indexes used below: 0 app system, 9 IB entity, 2 and 1 subsystem (unselected and
		/// selected), 3 message-type group, 4 message type, 7 interface group, 8 interface.
		/// </summary>
		private System.Windows.Forms.ImageList imageList1;
		
		/// <summary>
		/// 0 shows only message types, 1 shows only the interface group, 2 shows both; any other
		/// value shows neither group, although the subsystems are still loaded.
		/// </summary>
		public int DisplayMode = 2;
		/// <summary>
		/// Gates drag start in the mouse handlers. As a field of this class it hides the base
		/// control's property of the same name, so setting it does not make the control accept
		/// drops.
		/// </summary>
		public bool AllowDrop = true;
		/// <summary>
		/// Set before Init to steer expansion and preselection. After a selection it holds the
		/// entity built from the chosen node. It is also the payload of a drag.
		/// </summary>
		public BusinessEntity SelectedItem;
		/// <summary>
		/// Must be set before Init or Load; while it is null, loading leaves the tree empty.
		/// </summary>
		public IMOMIntegrationPortalForClient MOMPortal;
		/// <summary>
		/// Switches every query, node type and ID column name between the IB and the
		/// application-system variants. Init must run again after it changes.
		/// </summary>
		public bool IsIB;
		/// <summary>
		/// Optional. When set, a top-level node is added only if the rows loaded beneath it matched
		/// every non-null condition.
		/// </summary>
		public EntityTagFilterConditions EntityTagFilter;
		/// <summary>
		/// Refilled on each Init when MOMPortal is set; otherwise it keeps its previous contents.
		/// </summary>
		private System.Data.DataSet msgCateDs;
		/// <summary>
		/// Written by whichever loader first matches SelectedItem. Init applies it to the tree
		/// after loading finishes.
		/// </summary>
		private System.Windows.Forms.TreeNode selectedNode;
		/// <summary>
		/// Once true, later loaders stop matching, so the first match in load order wins.
		/// </summary>
		private bool bSelected;
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.TreeView tvBusEntities;

		/// <summary>
		/// The tree is sized to the whole control here and again on every Resize.
		/// </summary>
		public BusinessEntityTreeView()
		{
			InitializeComponent();

			tvBusEntities.ImageList = imageList1;
			tvBusEntities.Size = new System.Drawing.Size(this.Width ,this.Height);
		}

		protected override void Dispose(bool disposing)
		{
			if(disposing)
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(BusinessEntityTreeView));
			this.tvBusEntities = new System.Windows.Forms.TreeView();
			this.imageList1 = new System.Windows.Forms.ImageList(this.components);
			this.SuspendLayout();
			// 
			// tvBusEntities
			// 
			this.tvBusEntities.HideSelection = false;
			this.tvBusEntities.ImageIndex = -1;
			this.tvBusEntities.Location = new System.Drawing.Point(0, 0);
			this.tvBusEntities.Name = "tvBusEntities";
			this.tvBusEntities.SelectedImageIndex = -1;
			this.tvBusEntities.Size = new System.Drawing.Size(88, 88);
			this.tvBusEntities.TabIndex = 1;
			this.tvBusEntities.MouseDown += new System.Windows.Forms.MouseEventHandler(this.tvBusEntities_MouseDown);
			this.tvBusEntities.MouseUp += new System.Windows.Forms.MouseEventHandler(this.tvBusEntities_MouseUp);
			this.tvBusEntities.DoubleClick += new System.EventHandler(this.tvBusEntities_DoubleClick);
			this.tvBusEntities.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.tvBusEntities_AfterSelect);
			this.tvBusEntities.MouseMove += new System.Windows.Forms.MouseEventHandler(this.tvBusEntities_MouseMove);
			// 
			// imageList1
			// 
			this.imageList1.ImageSize = new System.Drawing.Size(16, 16);
			this.imageList1.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList1.ImageStream")));
			this.imageList1.TransparentColor = System.Drawing.Color.Transparent;
			// 
			// BusinessEntityTreeView
			// 
			this.Controls.Add(this.tvBusEntities);
			this.Name = "BusinessEntityTreeView";
			this.Size = new System.Drawing.Size(96, 96);
			this.Resize += new System.EventHandler(this.BusinessEntityTreeView_Resize);
			this.Load += new System.EventHandler(this.BusinessEntityTreeView_Load);
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// Keeps the inner tree filling the control.
		/// </summary>
		private void BusinessEntityTreeView_Resize(object sender, System.EventArgs e)
		{
			tvBusEntities.Size = new System.Drawing.Size(this.Width ,this.Height);
		}

		/// <summary>
		/// Raised with null EventArgs; handlers read SelectedItem for the chosen entity.
		/// </summary>
		public event System.EventHandler AfterSelect;

		/// <summary>
		/// Properties set before the control is first shown therefore take effect in the first
		/// load.
		/// </summary>
		private void BusinessEntityTreeView_Load(object sender, System.EventArgs e)
		{
			Init();
		}
		public void Reset()
		{
			Init();
		}
		/// <summary>
		/// The selection state is cleared before loading so that matches from a previous load are
		/// discarded. Assigning SelectedNode after loading raises the tree's AfterSelect, which
		/// rebuilds SelectedItem through SelectNode and raises this control's AfterSelect.
		/// </summary>
		public void Init()
		{
			selectedNode = null;
			bSelected = false;
			LoadMsgTypeCates();
			LoadAppSystems();
			if (selectedNode != null)
			{
				tvBusEntities.SelectedNode = selectedNode;
			}
		}
		private void LoadMsgTypeCates()
		{
			// With no portal, msgCateDs is left as it was.
			if (MOMPortal != null)
			{
				msgCateDs = MOMPortal.GetMsgTypeCategories();
			}
		}
		private void LoadAppSystems()
		{
			// Cleared first, so repeated Init calls do not duplicate nodes, even when the portal
			// is null.
			tvBusEntities.Nodes.Clear();
			if (MOMPortal == null)
			{
				return;
			}
			System.Data.DataSet sourceDs = null;
			if (IsIB)
			{
				sourceDs = MOMPortal.GetIBEntities();
			}
			else
			{
				sourceDs = MOMPortal.GetAppSystems();
			}
			// A null DataSet is looked up in GetError by the query's name. A non-empty error is
			// shown and then thrown out through Init. An empty or null error returns quietly with
			// an empty tree.
			if (sourceDs == null)
			{
				string sErr = null;
				if (IsIB)
				{
					sErr = MOMPortal.GetError("GetIBEntities");
				}
				else
				{
					sErr = MOMPortal.GetError("GetAppSystems");
				}
				if (sErr != null && sErr.Length > 0)
				{
					MessageBox.Show(sErr);
					throw new Exception(sErr);
				}
				return;
			}
			System.Data.DataTable appSysTable = sourceDs.Tables[0];
			if (appSysTable == null)
			{
				return;
			}
			foreach (System.Data.DataRow row in appSysTable.Rows)
			{
				// The row's values are stored in the node tag through Common.DataRowToHashtable;
				// later steps read them back with Common.GetRealNodeTagObject.
				System.Windows.Forms.TreeNode aAppSysNode = new TreeNode(row["FriendName"] as string);

				Hashtable htAppSystem = Common.DataRowToHashtable(row);
				CommonNodeTag aAppSysNodeTag = new CommonNodeTag(htAppSystem);

				TreeNodeTagInfo info;
				if (IsIB)
				{
					info = new TreeNodeTagInfo(TreeNodeType.IBEntity, aAppSysNodeTag);
					aAppSysNode.ImageIndex = 9;
					aAppSysNode.SelectedImageIndex = 9;
				}
				else
				{
					info = new TreeNodeTagInfo(TreeNodeType.AppSys, aAppSysNodeTag); 
					aAppSysNode.ImageIndex = 0;
					aAppSysNode.SelectedImageIndex = 0;
				}
				aAppSysNode.Tag = info;
				bool bExpand = false;
				// IB rows carry the system ID in AppSysID and other rows in ID. The app system
				// matching SelectedItem.AppSys.ID is expanded, and only that system passes bExpand
				// = true down to its subsystems.
				if (SelectedItem != null)
				{
					int nAppSysID = -1;
					if (IsIB)
					{
						nAppSysID = (int)row["AppSysID"];
					}
					else
					{
						nAppSysID = (int)row["ID"];
					}
					if (SelectedItem.AppSys.ID == nAppSysID)
					{
						aAppSysNode.Expand();
						bExpand = true;
					}
				}
				// Subsystems are loaded before the filter check because loading them is what marks
				// the filter conditions.
				LoadSubSystems(aAppSysNode, bExpand);
				// Example: with only AppType "A" set, a subsystem row with AppType "A" marks it,
				// Verify returns true and the node is added. Reset then clears the marks before
				// the next app system.
				if (EntityTagFilter != null)
				{
					if (EntityTagFilter.Verify())
					{
						tvBusEntities.Nodes.Add(aAppSysNode);
					}
					EntityTagFilter.Reset();
				}
				else
				{
					tvBusEntities.Nodes.Add(aAppSysNode);
				}
			}
		}

		/// <summary>
		/// Reads the parent row from the tag; a node with an empty or missing row gets no children.
		/// </summary>
		private void LoadSubSystems(TreeNode appSysNode, bool bExpand)
		{
			Hashtable htAppSystem = Common.GetRealNodeTagObject(appSysNode);
			if (htAppSystem == null || htAppSystem.Count == 0)
			{
				return;
			}

			System.Data.DataSet sourceDs =null;
			if (IsIB)
			{
				sourceDs = MOMPortal.GetAppTypesForIB((int)htAppSystem["AppSysID"]);
			}
			else
			{
				sourceDs = MOMPortal.GetAppTypes((int)htAppSystem["ID"]);
			}
			if (sourceDs == null)
			{
				string sErr = null;
				if (IsIB)
				{
					sErr = MOMPortal.GetError("GetAppTypesForIB");
				}
				else
				{
					sErr = MOMPortal.GetError("GetAppTypes");
				}
				if (sErr != null && sErr.Length > 0)
				{
					MessageBox.Show(sErr);
					throw new Exception(sErr);
				}
				return;
			}
			System.Data.DataTable appTypeTable = sourceDs.Tables[0];
			if (appTypeTable == null)
			{
				return;
			}
			foreach (System.Data.DataRow row in appTypeTable.Rows)
			{
				// Marks the AppType condition on the first subsystem whose AppType equals the
				// filter text; conditions already marked are skipped.
				if (EntityTagFilter != null && EntityTagFilter.IsChecked != true && EntityTagFilter.AppType != null && EntityTagFilter.AppType.IsChecked != true)
				{
					if (EntityTagFilter.AppType.Tag == row["AppType"] as string)
					{
						EntityTagFilter.AppType.IsChecked = true;
					}
				}
				System.Windows.Forms.TreeNode aSubSysNode = new TreeNode(row["FriendName"] as string);
				Hashtable htSubSystem = Common.DataRowToHashtable(row);
				CommonNodeTag aSubSysNodeTag = new CommonNodeTag(htSubSystem);
				
				TreeNodeTagInfo info;
				if (IsIB)
				{
					info = new TreeNodeTagInfo(TreeNodeType.IBSubSys, aSubSysNodeTag);
				}
				else
				{
					info = new TreeNodeTagInfo(TreeNodeType.SubSys, aSubSysNodeTag);
				}
				aSubSysNode.Tag = info;
				aSubSysNode.ImageIndex = 2;
				aSubSysNode.SelectedImageIndex = 1;
				appSysNode.Nodes.Add(aSubSysNode);
				bool bExpand2 = false;
				// bExpand is true only under the matching app system. Example with sibling IDs 5,
				// 7, 9 and SelectedItem.AppType.ID = 7, with no interface or message type set: 5
				// passes true so its descendants are searched, 7 becomes selectedNode, and 9 gets
				// false.
				if (bSelected == false && SelectedItem != null)
				{
					if (bExpand)
					{
						if (SelectedItem.AppType.ID == (int)row["ID"])
						{
							// Cleared so that siblings after the match do not pass the search
							// down.
							bExpand = false;
							// The node is only expanded, not selected, when a deeper interface or
							// message type is the real target.
							if (SelectedItem.AppTag.ID > 0 || SelectedItem.MsgType.ID > 0)
							{
								aSubSysNode.Expand();
								bExpand2 = true;
							}
							else
							{
								selectedNode = aSubSysNode;
								bSelected = true;
								bExpand2 = false;
							}
						}
						else
						{
							bExpand2 = true;
						}
					}
				}
				// Called for every subsystem, so the whole hierarchy is loaded up front rather
				// than on expand.
				LoadChildNodesForSubSys(aSubSysNode, bExpand2);
			}
		}

		/// <summary>
		/// Recurses once per child subsystem until a query returns no rows. It then adds the
		/// message-type group and, in modes 1 and 2, the interface group to this node.
		/// </summary>
		private void LoadChildNodesForSubSys(System.Windows.Forms.TreeNode subSysNode, bool bExpand)
		{
			Hashtable htSubSystem = Common.GetRealNodeTagObject(subSysNode);
			if (htSubSystem == null || htSubSystem.Count == 0)
			{
				return;
			}
			System.Data.DataSet sourceDs =null;
			if (IsIB)
			{
				// Both variants key child lookups on the subsystem's own ID together with its
				// AppSysID.
				sourceDs = MOMPortal.GetSubAppTypesForIB((int)htSubSystem["ID"], (int)htSubSystem["AppSysID"]);
			}
			else
			{
				sourceDs = MOMPortal.GetSubAppTypes((int)htSubSystem["ID"], (int)htSubSystem["AppSysID"]);
			}
			// Unlike the other loaders, a null DataSet without an error does not return here: the
			// group nodes below are still added.
			if (sourceDs == null)
			{
				string sErr = null;
				if (IsIB)
				{
					sErr = MOMPortal.GetError("GetSubAppTypesForIB");
				}
				else
				{
					sErr = MOMPortal.GetError("GetSubAppTypes");
				}
				if (sErr != null && sErr.Length > 0)
				{
					MessageBox.Show(sErr);
					throw new Exception(sErr);
				}
			}
			else
			{
				System.Data.DataTable subAppTypeTable = sourceDs.Tables[0];
				if (subAppTypeTable == null)
				{
					return;
				}
				foreach (System.Data.DataRow row in subAppTypeTable.Rows)
				{
					// IB rows are compared on EntityTag and other rows on AppSystem, still against
					// the AppType condition.
					if (EntityTagFilter != null && EntityTagFilter.IsChecked != true && EntityTagFilter.AppType != null && EntityTagFilter.AppType.IsChecked != true)
					{
						if (IsIB)
						{
							if (EntityTagFilter.AppType.Tag == row["EntityTag"] as string)
							{
								EntityTagFilter.AppType.IsChecked = true;
							}
						}
						else if (EntityTagFilter.AppType.Tag == row["AppSystem"] as string)
						{
							EntityTagFilter.AppType.IsChecked = true;
						}
					}
					System.Windows.Forms.TreeNode aChildSysNode = new TreeNode(row["FriendName"] as string);
					Hashtable htChildSystem = Common.DataRowToHashtable(row);
					CommonNodeTag aChildSysNodeTag = new CommonNodeTag(htChildSystem);

					TreeNodeTagInfo childInfo;
					if (IsIB)
					{
						childInfo = new TreeNodeTagInfo(TreeNodeType.IBSubSys, aChildSysNodeTag);
					}
					else
					{
						childInfo = new TreeNodeTagInfo(TreeNodeType.SubSys, aChildSysNodeTag);
					}
					aChildSysNode.Tag = childInfo;
					aChildSysNode.ImageIndex = 2;
					aChildSysNode.SelectedImageIndex = 1;
					subSysNode.Nodes.Add(aChildSysNode);
					bool bExpand2 = false;
					// Same expansion and selection rules as in LoadSubSystems, applied one level
					// deeper.
					if (bSelected == false && SelectedItem != null)
					{
						if (bExpand)
						{
							if (SelectedItem.AppType.ID == (int)row["ID"])
							{
								bExpand = false;
								if (SelectedItem.AppTag.ID > 0 || SelectedItem.MsgType.ID > 0)
								{
									aChildSysNode.Expand();
									bExpand2 = true;
								}
								else
								{
									selectedNode = aChildSysNode;
									bSelected = true;
									bExpand2 = false;
								}
							}
							else
							{
								bExpand2 = true;
							}
						}
					}
					LoadChildNodesForSubSys(aChildSysNode, bExpand2);
				}
			}

			// The group is added before loading because LoadMsgTypes finds its subsystem through
			// the group's Parent. It is removed afterwards in modes other than 0 and 2, so the
			// message-type table is still stored in every mode.
			System.Windows.Forms.TreeNode msgTypeGroupNode = new TreeNode("事件");
			msgTypeGroupNode.ImageIndex = 3;
			msgTypeGroupNode.SelectedImageIndex = 3;

			// Group nodes carry no row; SelectNode ignores their node types.
			CommonNodeTag aMsgGroupNodeTag = new CommonNodeTag(null);

			TreeNodeTagInfo info;
			if (IsIB)
			{
				info = new TreeNodeTagInfo(TreeNodeType.IBMsgTypeGroup, aMsgGroupNodeTag);
			}
			else
			{
				info = new TreeNodeTagInfo(TreeNodeType.MsgTypeGroup, aMsgGroupNodeTag);
			}
			msgTypeGroupNode.Tag = info;
			subSysNode.Nodes.Add(msgTypeGroupNode);

			try
            {
				LoadMsgTypes(msgTypeGroupNode, bExpand);
                if (DisplayMode != 0 && DisplayMode != 2)
				{
					subSysNode.Nodes.Remove(msgTypeGroupNode);
				}
			}
			catch (System.Exception aE)
			{
				// LoadMsgTypes has already shown its own message before throwing, so that text is
				// shown again here before the exception goes up through Init.
				MessageBox.Show(aE.Message);
				throw aE;
			}
			#region 服务接口
			// The interface group is built only for modes 1 and 2.
			if (DisplayMode == 1 || DisplayMode == 2)
			{
				System.Windows.Forms.TreeNode AppTagGroupNode = new TreeNode("服务接口");
				AppTagGroupNode.ImageIndex = 7;
				AppTagGroupNode.SelectedImageIndex = 7;

				CommonNodeTag aTagGroupNodeTag = new CommonNodeTag(null);
				if (IsIB)
				{
					info = new TreeNodeTagInfo(TreeNodeType.IBAppTagGroup, aTagGroupNodeTag);
				}
				else
				{
					info = new TreeNodeTagInfo(TreeNodeType.AppTagGroup, aTagGroupNodeTag);
				}
				AppTagGroupNode.Tag = info;
				subSysNode.Nodes.Add(AppTagGroupNode);
				
				try
				{
					LoadAppTags(AppTagGroupNode, bExpand);
				}
				catch (System.Exception aE)
				{
					MessageBox.Show(aE.Message);
					throw aE;
				}
			}
			#endregion
		}

		/// <summary>
		/// Reached only through the group node, whose Parent is the subsystem that owns the message
		/// types.
		/// </summary>
		private void LoadMsgTypes(TreeNode msgTypeGroupNode, bool bExpand)
		{
			Hashtable htSubSystem = Common.GetRealNodeTagObject(msgTypeGroupNode.Parent);
			if (htSubSystem == null || htSubSystem.Count == 0)
			{
				return;
			}
			System.Data.DataSet sourceDs = null;
			if (IsIB)
			{
				sourceDs = MOMPortal.GetMsgTypesForIB((int)htSubSystem["ID"]);
			}
			else
			{
				sourceDs = MOMPortal.GetMsgTypes((int)htSubSystem["ID"]);
			}
			if (sourceDs == null)
			{
				string sErr = null;
				if (IsIB)
				{
					sErr = MOMPortal.GetError("GetMsgTypesForIB");
				}
				else
				{
					sErr = MOMPortal.GetError("GetMsgTypes");
				}
				if (sErr != null && sErr.Length > 0)
				{
					MessageBox.Show(sErr);
					throw new Exception(sErr);
				}
				return;
			}
			System.Data.DataTable msgTypeTable = sourceDs.Tables[0];
			if (msgTypeTable == null)
			{
				return;
			}
			 // The fetched table is cached on the subsystem's tag under "MSGTYPES", replacing any
			 // earlier entry. This runs before the display-mode check.
			 if (msgTypeGroupNode.Parent.Tag is TreeNodeTagInfo)
            {
                TreeNodeTagInfo aInfo = msgTypeGroupNode.Parent.Tag as TreeNodeTagInfo;
                CommonNodeTag aSubSysTag = aInfo.Tag;
                if (aSubSysTag != null)
                {
                    if (aSubSysTag.ContextObjectColl.ContainsKey("MSGTYPES"))
                    {
                        aSubSysTag.ContextObjectColl["MSGTYPES"] = msgTypeTable;
                    }
                    else
                    {
                        aSubSysTag.ContextObjectColl.Add("MSGTYPES", msgTypeTable);
                    }
                }
            }
            // Nodes are created only in modes 0 and 2; in mode 1 only the cached table remains.
            if (this.DisplayMode == 0 || this.DisplayMode == 2)
            {
				foreach (System.Data.DataRow row in msgTypeTable.Rows)
				{
					// The message-type condition is compared only after the AppType condition has
					// been marked. Example: filter AppType "A" and MsgType "M"; a subsystem with
					// AppType "A" marks the first, and then its message type "M" marks the second.
					if (EntityTagFilter != null && EntityTagFilter.IsChecked != true && EntityTagFilter.AppType != null && EntityTagFilter.AppType.IsChecked != false && EntityTagFilter.MsgType != null && EntityTagFilter.MsgType.IsChecked != true)
					{
						if (EntityTagFilter.MsgType.Tag == row["MsgType"] as string)
						{
							EntityTagFilter.MsgType.IsChecked = true;
						}
					}
					System.Windows.Forms.TreeNode aMsgTypeNode = new TreeNode(row["FriendName"] as string);

					Hashtable htMsgType = Common.DataRowToHashtable(row);
					CommonNodeTag aMsgNodeTag = new CommonNodeTag(htMsgType);
					
					TreeNodeTagInfo info;
					if (IsIB)
					{
						info = new TreeNodeTagInfo(TreeNodeType.IBMsgTypeForSubSys, aMsgNodeTag);
					}
					else
					{
						info = new TreeNodeTagInfo(TreeNodeType.MsgTypeForSubSys, aMsgNodeTag);
					}
					aMsgTypeNode.Tag = info;
					aMsgTypeNode.ImageIndex = 4;
					aMsgTypeNode.SelectedImageIndex = 4;
					msgTypeGroupNode.Nodes.Add(aMsgTypeNode);
					if (bSelected == false && SelectedItem != null )
					{
						if (bExpand)
						{
							// A message type is selected only when no interface ID is set;
							// otherwise LoadAppTags takes the selection.
							if (SelectedItem.AppTag.ID <= 0 && SelectedItem.MsgType.ID == (int)row["ID"])
							{
								msgTypeGroupNode.Expand();
								aMsgTypeNode.Parent.Expand();
								selectedNode = aMsgTypeNode;
								bSelected = true;
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Same fetch-and-error pattern as LoadMsgTypes, for the interface rows of the group's
		/// parent subsystem.
		/// </summary>
		private void LoadAppTags(TreeNode appTagGroupNode, bool bExpand)
		{
			Hashtable htSubSystem = Common.GetRealNodeTagObject(appTagGroupNode.Parent);
			if (htSubSystem == null || htSubSystem.Count == 0)
			{
				return;
			}
			System.Data.DataSet sourceDs = null;
			if (IsIB)
			{
				sourceDs = MOMPortal.GetAppTagsForIB((int)htSubSystem["ID"]);
			}
			else
			{
				sourceDs = MOMPortal.GetAppTags((int)htSubSystem["ID"]);
			}
			if (sourceDs == null)
			{
				string sErr = null;
				if (IsIB)
				{
					sErr = MOMPortal.GetError("GetAppTagsForIB");
				}
				else
				{
					sErr = MOMPortal.GetError("GetAppTags");
				}
				if (sErr != null && sErr.Length > 0)
				{
					MessageBox.Show(sErr);
					throw new Exception(sErr);
				}
				return;
			}
			System.Data.DataTable appTagTable = sourceDs.Tables[0];
			if (appTagTable == null)
			{
				return;
			}
			foreach (System.Data.DataRow row in appTagTable.Rows)
			{
				// As with message types, the interface condition is compared only once the AppType
				// condition has been marked.
				if (EntityTagFilter != null && EntityTagFilter.IsChecked != true && EntityTagFilter.AppType != null && EntityTagFilter.AppType.IsChecked != false && EntityTagFilter.AppTag != null && EntityTagFilter.AppTag.IsChecked != true)
				{
					if (EntityTagFilter.AppTag.Tag == row["AppTag"] as string)
					{
						EntityTagFilter.AppTag.IsChecked = true;
					}
				}
				System.Windows.Forms.TreeNode AppTagNode = new TreeNode(row["FriendName"] as string);

				Hashtable htAppTag = Common.DataRowToHashtable(row);
				CommonNodeTag appTagNodeTag = new CommonNodeTag(htAppTag);

				TreeNodeTagInfo info;
				if (IsIB)
				{
					info = new TreeNodeTagInfo(TreeNodeType.IBAppTag, appTagNodeTag);
				}
				else
				{
					info = new TreeNodeTagInfo(TreeNodeType.AppTag, appTagNodeTag);
				}
				AppTagNode.Tag = info;
				AppTagNode.ImageIndex = 8;
				AppTagNode.SelectedImageIndex = 8;
				appTagGroupNode.Nodes.Add(AppTagNode);
				// Matching stops after the first interface whose ID equals SelectedItem.AppTag.ID.
				if (bSelected == false && SelectedItem != null && bExpand != false)
				{
					if (SelectedItem.AppTag.ID == (int)row["ID"])
					{
						bExpand = false;
						appTagGroupNode.Expand();
						// The interface is made the selection; when a message type is set, it is
						// also expanded.
						selectedNode = AppTagNode;
						bSelected = true;
						if (SelectedItem.MsgType.ID > 0)
						{
							AppTagNode.Expand();
						}
					}
				}
			}
		}

		/// <summary>
		/// Walks up to the root node recursively and returns the top-level row, so nested child
		/// subsystems resolve to their top-level app system.
		/// </summary>
		private Hashtable GetAppSystemNode(System.Windows.Forms.TreeNode theNode)
		{
			if (theNode.Parent == null)
			{
				return Common.GetRealNodeTagObject(theNode);
			}
			else
			{
				return GetAppSystemNode(theNode.Parent);
			}
		}
		private void tvBusEntities_AfterSelect(object sender, System.Windows.Forms.TreeViewEventArgs e)
		{
			SelectNode(e.Node);
		}

		private void SelectNode(System.Windows.Forms.TreeNode node)
		{
			// Each branch starts a new BusinessEntity, so fields from an earlier selection never
			// carry over. Only the leaf-like node types change SelectedItem and raise AfterSelect.
			TreeNodeTagInfo aTagInfo = Common.GetNodeTagObject(node);
			switch (aTagInfo.NodeType)
			{
				case TreeNodeType.AppSys:
				case TreeNodeType.IBEntity:
					{
						Hashtable htNode = Common.GetRealNodeTagObject(node);
						if (htNode == null || htNode.Count == 0)
						{
							return;
						}
						SelectedItem = new BusinessEntity();
						// Both modes read AppSysID here, so application-system rows must also
						// carry that column, although LoadAppSystems matched them on ID.
						SelectedItem.AppSys.ID = (int)htNode["AppSysID"];
						SelectedItem.AppSys.Value = htNode["FriendName"].ToString();
						if (IsIB)
						{
							SelectedItem.AppSys.Code = (string)htNode["EntityTag"];
						}
						else
						{
							SelectedItem.AppSys.Code = (string)htNode["AppSystem"];
						}
						Fire_AfterSelect();
					}
					break;
				case TreeNodeType.SubSys:
				case TreeNodeType.IBSubSys:
					{
						Hashtable htSys = Common.GetRealNodeTagObject(node);
						if (htSys == null || htSys.Count == 0)
						{
							return;
						}
						// For a nested child subsystem, AppType comes from the clicked node's row,
						// while AppSys comes from the root.
						Hashtable htApp = GetAppSystemNode(node);
						if (htApp == null || htApp.Count == 0)
						{
							return;
						}
						SelectedItem = new BusinessEntity();
						SelectedItem.AppSys.ID = (int)htApp["AppSysID"];
						SelectedItem.AppSys.Value = htApp["FriendName"].ToString();
						if (IsIB)
						{
							SelectedItem.AppSys.Code = (string)htApp["EntityTag"];
						}
						else
						{
							SelectedItem.AppSys.Code = (string)htApp["AppSystem"];
						}
						SelectedItem.AppType.ID = (int)htSys["ID"];
						SelectedItem.AppType.Value = htSys["FriendName"].ToString();
						SelectedItem.AppType.Code = (string)htSys["AppType"];
						Fire_AfterSelect();
					}
					break;
				case TreeNodeType.AppTag:
				case TreeNodeType.IBAppTag:
					{
						Hashtable htAppTag = Common.GetRealNodeTagObject(node);
						if (htAppTag == null || htAppTag.Count == 0)
						{
							return;
						}

						// An interface sits under its group, which sits under the subsystem, so
						// the subsystem is two levels up.
						System.Windows.Forms.TreeNode subSysNode = node.Parent.Parent;
						Hashtable htSubSystem = Common.GetRealNodeTagObject(subSysNode);
						if (htSubSystem == null || htSubSystem.Count == 0)
						{
							return;
						}
						Hashtable htApp = GetAppSystemNode(subSysNode);
						if (htApp == null || htApp.Count == 0)
						{
							return;
						}
						SelectedItem = new BusinessEntity();
						SelectedItem.AppSys.ID = (int)htApp["AppSysID"];
						SelectedItem.AppSys.Value = htApp["FriendName"].ToString();
						if (IsIB)
						{
							SelectedItem.AppSys.Code = (string)htApp["EntityTag"];
						}
						else
						{
							SelectedItem.AppSys.Code = (string)htApp["AppSystem"];
						}
						SelectedItem.AppType.ID = (int)htSubSystem["ID"];
						SelectedItem.AppType.Value = htSubSystem["FriendName"].ToString();
						SelectedItem.AppType.Code = (string)htSubSystem["AppType"];
						SelectedItem.AppTag.ID = (int)htAppTag["ID"];
						SelectedItem.AppTag.Value = htAppTag["FriendName"].ToString();
						SelectedItem.AppTag.Code = (string)htAppTag["AppTag"];
						// The interface's message type is taken from the first returned row only.
						// With no rows, the MsgType fields are not set here. The schema is fetched
						// only in IB mode.
						System.Data.DataSet ds = MOMPortal.GetMsgTypeForMOMService(SelectedItem.AppTag.ID);
						if (ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
						{
							System.Data.DataRow msgRow = ds.Tables[0].Rows[0];
							SelectedItem.MsgType.ID = (int)msgRow["ID"];
							SelectedItem.MsgType.Value = (string)msgRow["FriendName"];
							SelectedItem.MsgType.Code = (string)msgRow["MsgType"];
							if (IsIB)
							{
								SelectedItem.ESBSDL = MOMPortal.GetMsgSchemaForIB(SelectedItem.MsgType.ID);
							}
						}
						Fire_AfterSelect();
					}
					break;
				case TreeNodeType.MsgTypeForSubSys:
				case TreeNodeType.IBMsgTypeForSubSys:
				{
					Hashtable htMsg = Common.GetRealNodeTagObject(node);
					if (htMsg == null || htMsg.Count == 0)
					{
						return;
					}

					// Message types use the same two-level climb to reach their subsystem as
					// interfaces do.
					System.Windows.Forms.TreeNode subSysNode = node.Parent.Parent;
					Hashtable htSubSystem = Common.GetRealNodeTagObject(subSysNode);
					if (htSubSystem == null || htSubSystem.Count == 0)
					{
						return;
					}
					Hashtable htApp = GetAppSystemNode(subSysNode);
					if (htApp == null || htApp.Count == 0)
					{
						return;
					}
					SelectedItem = new BusinessEntity();
					SelectedItem.AppSys.ID = (int)htApp["AppSysID"];
					SelectedItem.AppSys.Value = htApp["FriendName"].ToString();
					if (IsIB)
					{
						SelectedItem.AppSys.Code = (string)htApp["EntityTag"];
					}
					else
					{
						SelectedItem.AppSys.Code = (string)htApp["AppSystem"];
					}
					SelectedItem.AppType.ID = (int)htSubSystem["ID"];
					SelectedItem.AppType.Value = htSubSystem["FriendName"].ToString();
					SelectedItem.AppType.Code = (string)htSubSystem["AppType"];
					SelectedItem.MsgType.ID = (int)htMsg["ID"];
					SelectedItem.MsgType.Value = htMsg["FriendName"].ToString();
					SelectedItem.MsgType.Code = (string)htMsg["MsgType"];
					// The schema source depends on IsIB; both calls are keyed on the message type
					// ID.
					if (IsIB)
					{
						SelectedItem.ESBSDL = MOMPortal.GetMsgSchemaForIB(SelectedItem.MsgType.ID);
					}
					else
					{
						SelectedItem.ESBSDL = MOMPortal.GetMsgSchema(SelectedItem.MsgType.ID);
					}
					Fire_AfterSelect();
				}
					break;
				// Group and category nodes leave SelectedItem as it was and raise no event.
				case TreeNodeType.AppTagGroup:
				case TreeNodeType.MsgTypeGroup:
				case TreeNodeType.MsgTypeCategory:
				case TreeNodeType.MsgTypeForAppTag:
				case TreeNodeType.IBMsgTypeGroup:
				case TreeNodeType.IBMsgTypeCategory:
				default:
					break;
			}
		}

		private void Fire_AfterSelect()
		{
			if (AfterSelect != null)
			{
				AfterSelect(this, null);
			}
		}


		public event System.EventHandler NodeDoubleClick;
		/// <summary>
		/// Nothing is done unless a handler is attached and a node is selected. Leaf nodes are
		/// re-selected first, so SelectedItem matches the node before NodeDoubleClick is raised
		/// with the original sender and arguments.
		/// </summary>
		private void tvBusEntities_DoubleClick(object sender, System.EventArgs e)
		{
			if (NodeDoubleClick != null && tvBusEntities.SelectedNode != null)
			{
				TreeNodeTagInfo info = Common.GetNodeTagObject(tvBusEntities.SelectedNode);
				switch (info.NodeType)
				{
					case TreeNodeType.MsgTypeForSubSys:
					case TreeNodeType.AppTag:
					case TreeNodeType.IBMsgTypeForSubSys:
					case TreeNodeType.IBAppTag:
						{
							SelectNode(tvBusEntities.SelectedNode);
							NodeDoubleClick(sender, e);
						}
						break;
					default:
						break;
				}
			}
		}

		/// <summary>
		/// Set on a left press over a draggable node; cleared by the first move or by the release.
		/// </summary>
		private bool mouseDown;
		private void tvBusEntities_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			if (AllowDrop && e.Button == MouseButtons.Left)
			{
				System.Windows.Forms.TreeNode aNode = tvBusEntities.GetNodeAt(e.X, e.Y);
				if (aNode != null)
				{
					TreeNodeTagInfo info = Common.GetNodeTagObject(aNode);
					// Only IB message-type and IB interface nodes can start a drag. SelectNode
					// runs at press time so the drag payload describes the pressed node.
					switch (info.NodeType)
					{
						case TreeNodeType.IBMsgTypeForSubSys:
						case TreeNodeType.IBAppTag:
						{
							SelectNode(aNode);
							mouseDown = true;
						}
						break;
						default:
						break;
					}
				}
			}
		}
		private void tvBusEntities_MouseMove(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			if (AllowDrop && mouseDown)
			{
				// DoDragDrop blocks until the drop completes. Clearing the flag afterwards limits
				// each press to one drag.
				this.DoDragDrop(SelectedItem, DragDropEffects.Copy);
				mouseDown = false;
			}
		}
		private void tvBusEntities_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			// A release without any movement disarms the drag, so a later move does not start one.
			if (AllowDrop && mouseDown)
			{
				mouseDown = false;
			}
		}
	}
	/// <summary>
	/// Node type plus payload. The single-argument constructor leaves Tag null.
	/// </summary>
	public class TreeNodeTagInfo
	{
		public TreeNodeType NodeType;
		public CommonNodeTag Tag;
		public TreeNodeTagInfo(TreeNodeType treeNodeType)
		{
			this.NodeType = treeNodeType;
		}
		public TreeNodeTagInfo(TreeNodeType treeNodeType, CommonNodeTag oTag)
		{
			this.NodeType = treeNodeType; 
			Tag = oTag;
		}
	}

	public class CommonNodeTag
	{
		/// <summary>
		/// Holds the row's values, or null for group nodes.
		/// </summary>
		public object RealObject;
		/// <summary>
		/// Extra keyed data for a node, such as the "MSGTYPES" table cached by LoadMsgTypes.
		/// </summary>
		public Hashtable ContextObjectColl = new Hashtable();
		public CommonNodeTag(object oObj)
		{
			RealObject = oObj;
		}
		/// <summary>
		/// The given table replaces the default empty one, so a null argument leaves
		/// ContextObjectColl null.
		/// </summary>
		public CommonNodeTag(object oObj, Hashtable context)
		{
			RealObject = oObj;
			ContextObjectColl = context;
		}
	}
	/// <summary>
	/// Tag is the text a loaded row must equal; IsChecked records that some row did.
	/// </summary>
	public class FilterCondition
	{
		public FilterCondition(string sTag)
		{
			Tag = sTag;
		}
		public bool IsChecked;
		public string Tag = "";
	}
	public class EntityTagFilterConditions
	{
		/// <summary>
		/// A null or whitespace-only argument leaves that condition null, which means it is not
		/// required.
		/// </summary>
		public EntityTagFilterConditions(string sAppType, string sMsgType, string sAppTag)
		{
			if (sAppType != null && sAppType.Trim().Length > 0)
			{
				this.AppType = new FilterCondition(sAppType);
			}
			if (sMsgType != null && sMsgType.Trim().Length > 0)
			{
				this.MsgType = new FilterCondition(sMsgType);
			}
			if (sAppTag != null && sAppTag.Trim().Length > 0)
			{
				this.AppTag = new FilterCondition(sAppTag);
			}
		}
		/// <summary>
		/// Called after each top-level node so that marks from one app system do not satisfy the
		/// next.
		/// </summary>
		public void Reset()
		{
			if (AppType != null)
			{
				AppType.IsChecked = false;
			}
			if (MsgType != null)
			{
				MsgType.IsChecked = false;
			}
			if (AppTag != null )
			{
				AppTag.IsChecked = false;
			}
			this.IsChecked = false;
		}
		/// <summary>
		/// Every non-null condition must be marked; with all three null it returns true. Example:
		/// with AppType and AppTag set but only AppType marked, it returns false at the AppTag
		/// check.
		/// </summary>
		public bool Verify()
		{
			if (AppType != null)
			{
				if (AppType.IsChecked == false)
				{
					IsChecked = false;
					return false;
				}
			}
			if (MsgType != null)
			{
				if (MsgType.IsChecked == false)
				{
					IsChecked = false;
					return false;
				}
			}
			if (AppTag != null)
			{
				if (AppTag.IsChecked == false)
				{
					IsChecked = false;
					return false;
				}
			}
			IsChecked = true;
			return true;
		}
		public FilterCondition AppType;
		public FilterCondition MsgType;
		public FilterCondition AppTag;
		public bool IsChecked;
	}
}
