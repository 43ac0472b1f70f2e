/*
 * Answers an ajax call. It reads the list id (List), parent field (PF) and chosen value (ID) from
 * the request, then loads the list's stored definitions and keeps the lookup or Oracle
 * associations for that parent. It then finds the chosen parent record, either in the lookup's
 * source list or in the Oracle table. It writes an ItemData XML document with one Meta element per
 * child field, holding FieldName and Value. When anything fails or nothing matches, the finally
 * block writes an empty ItemData document instead.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Linq;
using System.Data;
using FieldUpdater.Classes;
using System.Data.OracleClient;
using System.Xml;
using Microsoft.SharePoint;
using FieldUpdater;

namespace FieldUpdater.SharePointRoot.Template.Layouts
{
    /// <summary>
    /// This is the page that gets called via the ajax script. It will retrieve the ListID and ItemID from the querystring.
    /// If the source/parent field is a lookup or choice field, it will get the attached Lists ID and item. Then using the Field Associations defined, 
    /// it will send cascade back info to the ajax script, enabling the fields to be auto-populated based on the chosen parent item.
    /// </summary>
    public class GetListData : Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            // Set just before the final Response.End, so the finally block does not write a
            // second, empty document after the real one.
            bool redirected = false;
            try
            {
                // Retrieve the list id and item id.
                string listID = Request["List"];
                string parentField = Request["PF"];
                string itemID = Request["ID"];

                // new Guid throws on a missing or malformed List value; the catch and finally then
                // produce the empty response.
                ListDAL listDAL = new ListDAL(new Guid(listID));
                // Check to see if the field is the type we use.
                if (!(listDAL.List.Fields[parentField] is Microsoft.SharePoint.SPFieldLookup) &&
                    !(listDAL.List.Fields[parentField] is Microsoft.SharePoint.SPFieldChoice) &&
                    !(listDAL.List.Fields[parentField] is Microsoft.SharePoint.SPFieldText))
                {
                    // Other field types end the request here; the finally block still runs with
                    // the flag false.
                    Response.End();
                    return;
                }
                
                FieldAssociationCollection definitions = listDAL.GetDefinitions();
                // The query is deferred, so Count, First and each loop below run it again over the
                // same list.
                var fieldDefinitions = from field in definitions.Associations where field.ParentFieldName == parentField && (field.ConnectionType == ConnectionTypes.SharePointLookup || field.ConnectionType == ConnectionTypes.Oracle) select field;

                FieldUpdater.Classes.OracleConnection connection = null;
                // Oracle settings are keyed by parent field name, the same key
                // ManageFieldAssociations uses when saving them.
                if (definitions.OracleConnections.ContainsKey(parentField))
                    connection = definitions.OracleConnections[parentField];

                // With no matching association, nothing is written here and the finally block
                // sends the empty document.
                if (fieldDefinitions.Count() > 0)
                {
                    XmlDocument xDoc = new XmlDocument();
                    xDoc.LoadXml("<ItemData />");

                    // Get sharepoint item info.
                    if (fieldDefinitions.First().ConnectionType == ConnectionTypes.SharePointLookup)
                    {
                        // The cast expects a lookup field; for a choice or text parent it throws,
                        // and the request ends in the empty response.
                        SPFieldLookup parentFieldObject = (SPFieldLookup)listDAL.List.Fields[parentField];
                        //Get the lookup list ID and saved field name
                        SPWeb parentWeb = SPContext.Current.Site.OpenWeb(parentFieldObject.LookupWebId);
                        // parentWeb was opened from the current site and is disposed in the
                        // finally below, whether or not the lookup succeeds.
                        try
                        {
                            SPList parentList = parentWeb.Lists[new Guid(parentFieldObject.LookupList)];

                            SPListItem parentItem = null;
                            SPListItemCollection items = null;
                            int nID;
                            // A numeric value such as "12" is read as the item id in the lookup
                            // list. Any other value, such as "Blue", is XML-escaped and matched as
                            // text against the lookup's display field, and the first hit is used.
                            if (Int32.TryParse(itemID, out nID))
                                parentItem = parentList.GetItemById(nID);
                            else
                            {
                                // Check primary field instead
                                items = parentList.GetItems(new SPQuery()
                                {
                                    Query = String.Format("<Where><Eq><FieldRef Name=\"{0}\" /><Value Type=\"Text\">{1}</Value></Eq></Where>", parentFieldObject.LookupField, System.Security.SecurityElement.Escape(itemID))
                                });
                            }

                            if (items != null && items.Count > 0)
                                parentItem = items[0];

                            // With no parent item found, the document is still written, with no
                            // Meta elements.
                            if (parentItem != null)
                            {
                                foreach (FieldAssociation field in fieldDefinitions)
                                {
                                    // Build the xml response
                                    XmlElement element = xDoc.CreateElement("Meta");
                                    element.SetAttribute("FieldName", field.ChildFieldName);
                                    // ConnectingFieldName names the column of the parent item
                                    // whose value is copied into the child field.
                                    element.SetAttribute("Value", GetValue(parentItem, field.ConnectingFieldName));
                                    xDoc.DocumentElement.AppendChild(element);
                                }
                            }
                        }
                        finally
                        {
                            if (parentWeb != null) parentWeb.Dispose();
                        }
                    }
                    else if (fieldDefinitions.First().ConnectionType == ConnectionTypes.Oracle)
                    {
                        // connection is null when no Oracle settings are stored for this parent;
                        // the exception that follows ends in the empty response.
                        using (System.Data.OracleClient.OracleConnection connect = new System.Data.OracleClient.OracleConnection(connection.ConnectionString))
                        {
                            // Only entries that contain '=' are used, and each contributes the
                            // part after it. For example, "A=X;B=Y" selects "X,Y".
                            string columnNames = Global.Combine(connection.TargetColumns.Split(';').Where(strVals => strVals.Contains("=")).Select(strVals => strVals.Split('=')[1]), ',');
                            // The chosen value is passed as the bind parameter :itemId, while the
                            // table and column names come from the stored settings.
                            string sqlString = string.Format("SELECT {0} FROM {1} WHERE {2}=:itemId", columnNames, connection.TableName, connection.SourceColumn);

                            OracleCommand command = new OracleCommand(sqlString, connect);
                            command.Parameters.AddWithValue("itemId", itemID);
                            OracleDataAdapter adapter = new OracleDataAdapter(command);
                            DataTable values = new DataTable();
                            adapter.Fill(values);

                            // With no rows, the document is written without Meta elements.
                            if (values.Rows.Count > 0)
                            {
                                foreach (FieldAssociation field in fieldDefinitions)
                                {
                                    XmlElement element = xDoc.CreateElement("Meta");
                                    element.SetAttribute("FieldName", field.ChildFieldName);
                                    // ConnectingFieldName must be one of the selected columns;
                                    // otherwise the DataRow indexer throws and the response is the
                                    // empty document.
                                    element.SetAttribute("Value", GetDBValue(values, field.ConnectingFieldName));
                                    xDoc.DocumentElement.AppendChild(element);
                                }
                            }
                        }
                       
                    }

                    // Produce the response xml for the ajax call
                    Response.Write(xDoc.OuterXml);
                    // Marks the document as sent, so the finally block skips the fallback.
                    redirected = true;
                    Response.End();
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                // If for some reason there's no item data, just send an empty xml document for the ajax response
                if (!redirected)
                {
                    Response.Write("<ItemData />");
                    Response.End();
                }
            }
        }

        private string GetDBValue(DataTable dt, string fieldName)
        {
            // Reads the first row only. A database NULL arrives as DBNull, not null, so it becomes
            // DBNull's string form, which is empty.
            return (dt.Rows[0][fieldName] == null) ? string.Empty : dt.Rows[0][fieldName].ToString();
            
        }

        private string GetValue(SPListItem item, string fieldName)
        {
            // A null item or a null field value gives an empty string.
            return (item == null || item[fieldName] == null) ? string.Empty : item[fieldName].ToString();
        }
    }
}
