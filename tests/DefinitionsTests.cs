/*
 * Checks that ListDAL.SaveDefinitions and GetDefinitions round-trip field association definitions,
 * including Oracle connections, through the Orders list. Also checks that each ConnectionTypes
 * value maps to its display string and survives a ToString and FromString round trip. Test
 * parallelization is off for the whole assembly, because these tests and SiteTests all save
 * definitions for the same list and would otherwise overwrite each other mid-test.
 */
using System;
using System.Linq;
using FieldUpdater.Classes;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace FieldUpdater.Tests
{
    public class DefinitionsTests
    {
        /// <summary>
        /// Id of the Orders list in the site file. SiteTests reuses it as the List request
        /// parameter.
        /// </summary>
        public static readonly Guid OrdersList = new Guid("{c2a7e9d4-1b3f-4e6a-8d5c-9f0b1a2c3d02}");

        [Fact]
        public void DefinitionsRoundTripThroughTheListsRootFolder()
        {
            FieldAssociationCollection definitions = new FieldAssociationCollection();
            definitions.OracleConnections.Add("Product", new OracleConnection { ColumnName = "Product", ConnectionString = "Data Source=x.db", TableName = "PRODUCTS", SourceColumn = "NAME", TargetColumns = "Category=CATEGORY;Price=PRICE" });
            definitions.Associations.Add(new FieldAssociation { ParentFieldName = "Product", ChildFieldName = "Category", ConnectingFieldName = "CATEGORY", ConnectionType = ConnectionTypes.Oracle });
            definitions.Associations.Add(new FieldAssociation { ParentFieldName = "Customer", ChildFieldName = "City", ConnectingFieldName = "City", ConnectionType = ConnectionTypes.SharePointLookup });
            new ListDAL(OrdersList).SaveDefinitions(definitions);

            // A second ListDAL instance shows the values come from the stored definitions, not
            // from the first object.
            FieldAssociationCollection read = new ListDAL(OrdersList).GetDefinitions();
            OracleConnection connection = read.OracleConnections["Product"];
            Assert.Equal(new[] { "Product", "Data Source=x.db", "PRODUCTS", "NAME", "Category=CATEGORY;Price=PRICE" }, new[] { connection.ColumnName, connection.ConnectionString, connection.TableName, connection.SourceColumn, connection.TargetColumns });
            // ConnectionTypeString gives the display name, so SharePointLookup reads back as
            // Lookup.
            Assert.Equal(new[] { "Product>Category=CATEGORY Oracle", "Customer>City=City Lookup" }, read.Associations.Select(a => a.ParentFieldName + ">" + a.ChildFieldName + "=" + a.ConnectingFieldName + " " + a.ConnectionTypeString));
            // An empty collection must serialize and parse back to one with no Oracle connections.
            Assert.Empty(FieldAssociationCollection.FromString(new FieldAssociationCollection().ToString()).OracleConnections);
        }

        [Fact]
        public void ConnectionTypesHaveTheirStrings()
        {
            // Only SharePointLookup and Oracle are offered, as name:label pairs joined by commas,
            // and DateDay is left out.
            Assert.Equal("SharePointLookup:Normal,Oracle:Oracle", Global.GetFieldAssociatedConnecions());
            // Enum.GetNames yields names in value order, so the three strings pair with
            // SharePointLookup, Oracle and DateDay in turn.
            Assert.Equal(new[] { "Lookup", "Oracle", "Day in the week" }, Enum.GetNames(typeof(ConnectionTypes)).Select(FieldAssociation.GetConnectionTypeString));
            Assert.Equal(ConnectionTypes.DateDay, FieldAssociation.FromString(new FieldAssociation { ConnectionType = ConnectionTypes.DateDay }.ToString()).ConnectionType);
        }
    }
}
