/*
 * Drives the running site over HTTP. Each test first saves field association definitions for the
 * Orders list through ListDAL. It then fetches GetListData.aspx or the list form and compares the
 * returned text exactly. GetListData answers, for a parent field and a chosen value, an ItemData
 * element with one Meta per child field it fills. Because WebClient throws on an error status,
 * every empty-result case also shows that the page answers normally.
 */
using System;
using System.IO;
using System.Net;
using System.Text.RegularExpressions;
using FieldUpdater.Classes;
using Mono.Data.Sqlite;
using Xunit;

namespace FieldUpdater.Tests
{
    /// <summary>GetListData.aspx and the list form, over HTTP against the site that `bash run.sh test` serves.</summary>
    public class SiteTests
    {
        /// <summary>
        /// Paths are appended starting with a slash, so this base URL should carry no trailing
        /// slash.
        /// </summary>
        private static readonly string Site = Environment.GetEnvironmentVariable("FIELDUPDATER_URL");
        /// <summary>
        /// The B format puts the Guid in braces, the form the list form prints back in its
        /// EnsureFormParameters call.
        /// </summary>
        private static readonly string Orders = DefinitionsTests.OrdersList.ToString("B");

        private static string Get(string path)
        {
            using (WebClient client = new WebClient())
                return client.DownloadString(Site + path);
        }

        private static string GetListData(string parentField, string id)
        {
            // Only the id is escaped, so parentField must be a plain field name.
            return Get("/_layouts/GetListData.aspx?List=" + Orders + "&PF=" + parentField + "&ID=" + Uri.EscapeDataString(id));
        }

        private static void Save(FieldAssociationCollection definitions, params FieldAssociation[] associations)
        {
            // Appends to whatever the collection already holds, so SaveProducts's Oracle
            // connection is saved together with its associations.
            definitions.Associations.AddRange(associations);
            new ListDAL(DefinitionsTests.OrdersList).SaveDefinitions(definitions);
        }

        /// <summary>Saves an Oracle association for Product on a SQLite table of products made with parameters.</summary>
        private static void SaveProducts()
        {
            // A fresh temp file per call gives each test a product table holding exactly these
            // three rows.
            string path = Path.GetTempFileName();
            using (SqliteConnection connection = new SqliteConnection("Data Source=" + path))
            {
                // The connection must be open before the commands below can run.
                connection.Open();
                new SqliteCommand("CREATE TABLE PRODUCTS (NAME TEXT, CATEGORY TEXT, PRICE TEXT)", connection).ExecuteNonQuery();
                foreach (string[] row in new[] { new[] { "Lamp", "Lighting", "25" }, new[] { "Desk", "Furniture", "250" }, new[] { "Chair", "Furniture", "40" } })
                {
                    // Colon-prefixed named parameters, which SQLite accepts and the Oracle client
                    // also uses.
                    SqliteCommand insert = new SqliteCommand("INSERT INTO PRODUCTS VALUES (:name, :category, :price)", connection);
                    insert.Parameters.AddWithValue("name", row[0]);
                    insert.Parameters.AddWithValue("category", row[1]);
                    insert.Parameters.AddWithValue("price", row[2]);
                    insert.ExecuteNonQuery();
                }
            }
            FieldAssociationCollection definitions = new FieldAssociationCollection();
            // TargetColumns pairs each child field with its column, Category=CATEGORY and
            // Price=PRICE, matching the two Oracle associations below.
            definitions.OracleConnections.Add("Product", new OracleConnection { ColumnName = "Product", ConnectionString = "Data Source=" + path, TableName = "PRODUCTS", SourceColumn = "NAME", TargetColumns = "Category=CATEGORY;Price=PRICE" });
            Save(definitions,
                new FieldAssociation { ParentFieldName = "Product", ChildFieldName = "Category", ConnectingFieldName = "CATEGORY", ConnectionType = ConnectionTypes.Oracle },
                new FieldAssociation { ParentFieldName = "Product", ChildFieldName = "Price", ConnectingFieldName = "PRICE", ConnectionType = ConnectionTypes.Oracle },
                new FieldAssociation { ParentFieldName = "Customer", ChildFieldName = "City", ConnectingFieldName = "City", ConnectionType = ConnectionTypes.SharePointLookup });
        }

        [Fact]
        public void LookupParentAnswersTheChosenItemsConnectingFields()
        {
            Save(new FieldAssociationCollection(),
                new FieldAssociation { ParentFieldName = "Customer", ChildFieldName = "City", ConnectingFieldName = "City", ConnectionType = ConnectionTypes.SharePointLookup },
                new FieldAssociation { ParentFieldName = "Customer", ChildFieldName = "Country", ConnectingFieldName = "Country", ConnectionType = ConnectionTypes.SharePointLookup },
                new FieldAssociation { ParentFieldName = "Customer", ChildFieldName = "Title", ConnectingFieldName = "Day", ConnectionType = ConnectionTypes.DateDay });
            // Only the two lookup children appear, and the DateDay association on Customer adds no
            // Meta. Attribute order and self-closing elements are compared as exact text.
            string oslo = "<ItemData><Meta FieldName=\"City\" Value=\"Oslo\" /><Meta FieldName=\"Country\" Value=\"Norway\" /></ItemData>";
            Assert.Equal(oslo, GetListData("Customer", "2"));
            // The customer's shown text reaches the same item as its ID 2, so the page accepts
            // either.
            Assert.Equal(oslo, GetListData("Customer", "Fabrikam"));
            // An unknown text or ID gives an empty ItemData rather than an error.
            Assert.Equal("<ItemData />", GetListData("Customer", "Nobody"));
            Assert.Equal("<ItemData />", GetListData("Customer", "99"));
            // Title is only a child field, never a parent, so even a valid ID yields nothing.
            Assert.Equal("<ItemData />", GetListData("Title", "2"));
            Assert.Equal("<ItemData />", GetListData("NoSuchField", "2"));
        }

        [Fact]
        public void OracleParentAnswersTheRowsTargetColumns()
        {
            SaveProducts();
            // Lamp matches NAME, and its row's CATEGORY and PRICE come back as the Category and
            // Price children.
            Assert.Equal("<ItemData><Meta FieldName=\"Category\" Value=\"Lighting\" /><Meta FieldName=\"Price\" Value=\"25\" /></ItemData>", GetListData("Product", "Lamp"));
            // No row is named Sofa, so nothing is filled.
            Assert.Equal("<ItemData />", GetListData("Product", "Sofa"));
        }

        [Fact]
        public void ListFormCarriesTheFieldAssociationScripts()
        {
            SaveProducts();
            string form = Get("/ListForm.aspx?List=" + Orders);
            // The script include must appear exactly once, even though several fields are
            // associated.
            Assert.Single(Regex.Matches(form, "FAScripts.js"));
            Assert.Contains("EnsureFormParameters('" + Orders + "', '" + Site + "');", form);
            Assert.Contains("EnsureSubField('Customer', 'City');", form);
            Assert.Contains("EnsureSubField('Product', 'Price');", form);
            // Parent options are the NAME values sorted: Chair,Desk,Lamp from the inserted Lamp,
            // Desk, Chair. The last argument is the current value, which is empty on a new form.
            Assert.Contains("FillDropDownFirstTime('Product', 'Chair,Desk,Lamp', '');", form);
            // With ID=1 the form edits item 1, whose Product is Desk, so Desk becomes the current
            // value.
            Assert.Contains("FillDropDownFirstTime('Product', 'Chair,Desk,Lamp', 'Desk');", Get("/ListForm.aspx?List=" + Orders + "&ID=1"));
        }
    }
}
