using System.Collections.Generic;

namespace FieldUpdater.Classes
{
    /// <summary>
    /// Holds the field associations of a list together with the oracle connections, keyed by parent field name.
    /// </summary>
    public class FieldAssociationCollection
    {
        /// <summary>
        /// Keyed by parent field name, so a parent field has at most one Oracle connection, which
        /// all its Oracle associations use.
        /// </summary>
        public SerializableDictionary<string, OracleConnection> OracleConnections = new SerializableDictionary<string, OracleConnection>();
        /// <summary>
        /// The management page addresses entries by their position here, so order matters.
        /// </summary>
        public List<FieldAssociation> Associations = new List<FieldAssociation>();

        public override string ToString()
        {
            return Global.SerializeObject(this);
        }

        public static FieldAssociationCollection FromString(string xmlString)
        {
            return Global.DeserializeObject<FieldAssociationCollection>(xmlString);
        }
    }
}
