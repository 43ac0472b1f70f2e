/*
 * Admin page for a list's association definitions. On each action it loads the whole collection
 * through ListDAL, changes it, saves it back, and rebinds the grid in OnPreRender. A hidden field
 * carries the index of the row being edited, or -1 when adding. Oracle associations are managed as
 * a group: one OracleConnection per parent field, plus one association per Dest=Source entry of
 * the target columns text. Saving an Oracle entry therefore replaces that parent's whole group.
 */
using System;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Xml.Linq;
using Microsoft.SharePoint;
using FieldUpdater.Classes;
using System.Collections.Generic;

namespace FieldUpdater.SharePointRoot.Template.Layouts
{
	public class ManageFieldAssociations : System.Web.UI.Page
	{
		#region Controls

		protected System.Web.UI.HtmlControls.HtmlForm form1;
		protected System.Web.UI.WebControls.Button cmdAdd;
		protected System.Web.UI.WebControls.Button cmdUpdate;
		protected System.Web.UI.WebControls.Button cmdCancel;
		protected System.Web.UI.WebControls.Button cmdDelete;
		protected System.Web.UI.WebControls.TextBox txtSource;
		protected System.Web.UI.WebControls.TextBox txtDestination;
		protected System.Web.UI.WebControls.TextBox txtConnection;
		protected System.Web.UI.WebControls.TextBox txtConnectionString;
		protected System.Web.UI.WebControls.TextBox txtTableName;
		protected System.Web.UI.WebControls.TextBox txtSourceColumn;
		protected System.Web.UI.WebControls.TextBox txtTargetColumns;
		protected System.Web.UI.WebControls.DropDownList ddlConnectionType;
		protected System.Web.UI.WebControls.GridView gvDefinitions;
		protected System.Web.UI.WebControls.HiddenField hidEditIndex;
        protected System.Web.UI.HtmlControls.HtmlTableRow trConnectionField;
        protected System.Web.UI.HtmlControls.HtmlTableRow trTargetField;
        protected System.Web.UI.HtmlControls.HtmlTableRow trOracleConnectionSettings;

        #endregion        

		/// <summary>
		/// Created on first use from the List query string value; new Guid throws if that value is
		/// missing or malformed.
		/// </summary>
		private ListDAL m_ListDAL = null;
		public ListDAL ListDAL
		{
			get
			{
				if (m_ListDAL == null)
					m_ListDAL = new ListDAL( new Guid(Request["List"]));
				return m_ListDAL;
			}
		}

		protected void Page_Load(object sender, EventArgs e)
		{
			// Handlers are attached on every load, including postbacks, so the button events are
			// raised. Add and update share one handler, which tells them apart by CommandName.
			cmdAdd.Click += new EventHandler(cmdAdd_Click);
			cmdUpdate.Click += new EventHandler(cmdAdd_Click);
			cmdCancel.Click += new EventHandler(cmdCancel_Click);
			cmdDelete.Click += new EventHandler(cmdDelete_Click);
            gvDefinitions.RowEditing += new GridViewEditEventHandler(gvDefinitions_RowEditing);
			// The drop-down is filled only on the first request. Each item's value is the enum
			// name and its text comes from GetConnectionTypeString; for example, DateDay shows as
			// "Day in the week".
			if (!IsPostBack)
			{
                string[] types = Enum.GetNames(typeof(ConnectionTypes));
                foreach (string type in types)
                    ddlConnectionType.Items.Add(new ListItem(FieldAssociation.GetConnectionTypeString(type), type)); 
			}
		}

		private void cmdDelete_Click(object sender, EventArgs e)
		{
			FieldAssociationCollection definitions = ListDAL.GetDefinitions();
			// The index is the row chosen in RowEditing; only that one association is removed from
			// Associations.
			int nIndex = Int32.Parse(hidEditIndex.Value);
			definitions.Associations.RemoveAt(nIndex);
			ListDAL.SaveDefinitions(definitions);
			SetMode( PageMode.New );
		}
		private void cmdCancel_Click(object sender, EventArgs e)
		{
			SetMode( PageMode.New );
		}

		private void gvDefinitions_RowEditing(object sender, GridViewEditEventArgs e)
		{
			// NewEditIndex is used directly as an index into Associations, which works because the
			// grid is bound to that list in the same order.
			int nIndex = e.NewEditIndex;
			FieldAssociationCollection definitions = ListDAL.GetDefinitions();
			FieldAssociation definition = definitions.Associations[nIndex];
			txtSource.Text = definition.ParentFieldName;
            string strType = definition.ConnectionType.ToString();
            
            if (definition.ConnectionType == ConnectionTypes.Oracle)
            {
                // Setup oracle stuff
                if (definitions.OracleConnections.ContainsKey(definition.ParentFieldName))
                {
                    OracleConnection connection = definitions.OracleConnections[definition.ParentFieldName];
                    txtConnectionString.Text = connection.ConnectionString;
                    txtSourceColumn.Text = connection.SourceColumn;
                    txtTableName.Text = connection.TableName;
                }

                // All associations sharing the parent are joined back into Dest=Source text; for
                // example, children A and B fed from X and Y give "A=X;B=Y".
                txtTargetColumns.Text = Global.Combine(definitions.Associations.Where(def => def.ParentFieldName == definition.ParentFieldName).Select(def => def.ChildFieldName + "=" + def.ConnectingFieldName), ';');
            }
            else
            {
                txtDestination.Text = definition.ChildFieldName;
                txtConnection.Text = definition.ConnectingFieldName;
            }

			// Selects the drop-down item whose value is the enum name; if none matches, the
			// selection is left unchanged.
			for (int i = 0; i<ddlConnectionType.Items.Count; i++)
				if (ddlConnectionType.Items[i].Value == strType)
					ddlConnectionType.SelectedIndex = i;

            // The connection field row shows only for lookups, the target field row for every type
            // except Oracle, and the Oracle settings row only for Oracle.
            trConnectionField.Style[HtmlTextWriterStyle.Display] = definition.ConnectionType == ConnectionTypes.SharePointLookup ? "block" : "none";
            trTargetField.Style[HtmlTextWriterStyle.Display] = definition.ConnectionType != ConnectionTypes.Oracle ? "block" : "none";
            trOracleConnectionSettings.Style[HtmlTextWriterStyle.Display] = definition.ConnectionType == ConnectionTypes.Oracle ? "block" : "none";

			// The row index is kept in the hidden field for the later update or delete.
			SetMode( PageMode.Edit, nIndex.ToString() );
		}

		private void SetMode(PageMode pageMode)
		{
			SetMode(pageMode, "-1");
		}
		private void SetMode(PageMode pageMode, string index)
		{
			// Edit mode shows update, delete and cancel; new mode hides them and stores -1 as the
			// index.
			bool editMode = (pageMode == PageMode.Edit);
			cmdUpdate.Visible = editMode;
			cmdDelete.Visible = editMode;
			cmdCancel.Visible = editMode;
			hidEditIndex.Value = index;
		}

		private void cmdAdd_Click(object sender, EventArgs e)
		{
			// The clicked button's CommandName decides the action: "Update" edits the row at the
			// stored index, and anything else adds.
			bool update = ((Button)sender).CommandName == "Update";

			FieldAssociationCollection definitions = ListDAL.GetDefinitions();
			// The index is -1 when adding and is only read on update.
			int nIndex = Int32.Parse(hidEditIndex.Value);
            ConnectionTypes connectionType = (ConnectionTypes)Enum.Parse(typeof(ConnectionTypes), ddlConnectionType.SelectedValue);

            if (connectionType == ConnectionTypes.Oracle)
            {
                string parentFieldName = txtSource.Text;
                // On update the edited row's old parent name is taken as well, so the Oracle
                // settings stored under a renamed parent are removed too.
                string oldParentFieldName = update ? definitions.Associations[nIndex].ParentFieldName : parentFieldName;
                if (definitions.OracleConnections.ContainsKey(txtSource.Text))
                    definitions.OracleConnections.Remove(txtSource.Text);
                definitions.OracleConnections.Remove(oldParentFieldName);

                // Removes every association with the new parent name of any type, and Oracle
                // associations with the old name. The i-- keeps the loop on the element that moves
                // into the freed slot.
                for (int i = 0; i < definitions.Associations.Count; i++)
                    if (definitions.Associations[i].ParentFieldName == parentFieldName || (definitions.Associations[i].ParentFieldName == oldParentFieldName && definitions.Associations[i].ConnectionType == ConnectionTypes.Oracle))
                        definitions.Associations.RemoveAt(i--);

                // With empty target text, the group stays removed and no settings are stored.
                if (!String.IsNullOrEmpty(txtTargetColumns.Text))
                {
                    definitions.OracleConnections.Add(txtSource.Text, new OracleConnection { ColumnName = txtSource.Text, ConnectionString = txtConnectionString.Text, TableName = txtTableName.Text, SourceColumn = txtSourceColumn.Text, TargetColumns = txtTargetColumns.Text });

                    // Each non-empty entry containing '=' becomes one association with this
                    // parent. For example, "A=X;B=Y" yields children A and B with connecting
                    // fields X and Y.
                    definitions.Associations.AddRange(txtTargetColumns.Text.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries).Where(str => str.Contains("=")).Select(str => 
                        new FieldAssociation 
                        {
                            ParentFieldName = parentFieldName, 
                            ConnectionType = ConnectionTypes.Oracle, 
                            ChildFieldName = str.Split('=')[0], 
                            ConnectingFieldName = str.Split('=')[1]
                        }));
                }
            }
            else
            {
                if (update)
                {
                    // A non-Oracle update edits the chosen row in place. If that row was Oracle,
                    // its parent's settings and its Oracle sibling rows are removed first.
                    FieldAssociation definition = definitions.Associations[nIndex];
                    if (definition.ConnectionType == ConnectionTypes.Oracle)
                    {
                        definitions.OracleConnections.Remove(definition.ParentFieldName);
                        definitions.Associations.RemoveAll(def => def != definition && def.ParentFieldName == definition.ParentFieldName && def.ConnectionType == ConnectionTypes.Oracle);
                    }
                    definition.ParentFieldName = txtSource.Text;
                    definition.ChildFieldName = txtDestination.Text;
                    definition.ConnectingFieldName = txtConnection.Text;
                    definition.ConnectionType = connectionType;
                }
                else
                {
                    definitions.Associations.Add(new FieldAssociation { ParentFieldName = txtSource.Text, ChildFieldName = txtDestination.Text, ConnectingFieldName = txtConnection.Text, ConnectionType = connectionType});
                }
            }
			// The whole collection is written back to the list's root folder, and the form returns
			// to new mode.
			ListDAL.SaveDefinitions( definitions );
			SetMode( PageMode.New );
		}

		protected override void OnPreRender(EventArgs e)
		{
			base.OnPreRender(e);
			// Bound here, after the click handlers have run, so the grid shows the saved state in
			// the order of Associations that the row indexes depend on.
			gvDefinitions.DataSource = ListDAL.GetDefinitions().Associations;
			gvDefinitions.DataBind();
		}
	}
}
