using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Linq;
using System.Text;
using System.Data.OracleClient;
using System.Data;
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebControls;

namespace FieldUpdater.Classes
{
    /// <summary>
    /// Field control that writes the client script tying this field into its associations before
    /// rendering the field itself.
    /// </summary>
    public class FieldAssociationLoader : FieldMetadata
    {
        private const string FormParametersKey = "FUFormParameters";
        private const string FormIncludeScriptKey = "FUFormIncludeScript";

        /// <summary>
        /// Added this method in to add in js code for the client side script.
        /// </summary>
        protected override void Render(HtmlTextWriter writer)
        {
            // First ensure that the js code for the form parameters was added
            // and the js file for the associations was included
            if (!Page.ClientScript.IsClientScriptBlockRegistered(typeof(FieldAssociationLoader), FormParametersKey))
            {
                // Registering an empty block only marks the key, so the script include and
                // EnsureFormParameters are emitted once per page even when several fields use this
                // control.
                Page.ClientScript.RegisterClientScriptBlock(typeof(FieldAssociationLoader), FormParametersKey, string.Empty);
                // The "B" format writes the list ID in braces, e.g.
                // {xxxxxxxx-xxxx-xxxx-xxxx-xxxxxxxxxxxx}.
                this.Controls.Add(new LiteralControl(string.Format(@"
<script type='text/javascript' src='/_layouts/ManageFieldAssociations/FAScripts.js'></script>
<script type='text/javascript'>EnsureFormParameters('{0}', '{1}');</script>", this.ListId.ToString("B"), JsEncode(this.Web.Url))));
            }

            // Make sure that the pages scripts are added first, this integrates with our scripts.
            ListDAL listDAL = new ListDAL(ListId);
            // Definitions are read again from the list root folder on every render.
            FieldAssociationCollection definitions = listDAL.GetDefinitions();

            // For Child field controls, we need to get the parent fieldname.
            var child_fields = from field in definitions.Associations where field.ChildFieldName == Field.Title select field;

            // A field may be the child of only one association; Single throws when more than one
            // matches.
            if (child_fields != null && child_fields.Count() > 0)
            {
                // We need to know the parent for this child field, to make the ajax call in the script.
                FieldAssociation f = child_fields.Single();
                // The script gets the parent name so it can request data for this child when the
                // parent changes.
                this.Controls.Add(new LiteralControl(string.Format(@"<script type='text/javascript'>EnsureSubField('{0}', '{1}');</script>", JsEncode(f.ParentFieldName), JsEncode(f.ChildFieldName))));
            }

            // If this is an oracle field, it will have a dictionary entry with TargetColumns defined
            OracleConnection connection;
            // Only Oracle parent fields have a connection entry, keyed by the field title.
            if (definitions.OracleConnections.ContainsKey(Field.Title))
            {
                connection = definitions.OracleConnections[Field.Title];
                using (System.Data.OracleClient.OracleConnection connect = new System.Data.OracleClient.OracleConnection(connection.ConnectionString))
                {
                    // Create a command, distinct removes duplicates
                    string sqlString = string.Format(OracleConnection.ValuesSelect, connection.TableName, connection.SourceColumn);
                    OracleCommand command = new OracleCommand(sqlString, connect);

                    OracleDataAdapter adapter = new OracleDataAdapter(command);
                    DataTable values = new DataTable();
                    // Fill opens the connection itself and closes it again when done.
                    adapter.Fill(values);

                    // Build choices, only use non-null values
                    string strChoices = Global.Combine(values.Rows.Cast<DataRow>().Where(row => row[connection.SourceColumn] != null).Select(row => row[connection.SourceColumn].ToString()), ',');

                    // If the field has a value already, get it now so we can add it on first load.
                    string strSelected = string.Empty;
                    // Only edit mode has a stored value to preselect; new forms start empty.
                    if (ControlMode == SPControlMode.Edit)
                        strSelected = ListItem[Field.Title] == null ? string.Empty : ListItem[Field.Title].ToString();

                    // Running this update will fill the drop down for the first time, then if the field has an associated field, it will
                    // fill in that section with the first row it finds of the table. That way it will populate the field associations - 
                    // The field associations can then take over as normal.
                    this.Controls.Add(new LiteralControl(string.Format("<script type='text/javascript'>FillDropDownFirstTime('{0}', '{1}', '{2}');</script>", JsEncode(Field.Title), JsEncode(strChoices), JsEncode(strSelected))));
                }
            }
            
            // Add in the rest of the page.
            base.Render(writer);
        }

        /// <summary>
        /// Encodes a value for use inside a quoted JavaScript string literal.
        /// </summary>
        private static string JsEncode(string value)
        {
            // Null and empty input both give an empty string.
            if (string.IsNullOrEmpty(value))
                return string.Empty;
            StringBuilder builder = new StringBuilder(value.Length);
            foreach (char c in value)
            {
                if (c == '\\' || c == '\'' || c == '"' || c == '<' || c == '>' || c == '&' || c < ' ' || c == '\u2028' || c == '\u2029')
                    builder.AppendFormat("\\u{0:x4}", (int)c);
                else
                    builder.Append(c);
            }
            return builder.ToString();
        }
    }
}
