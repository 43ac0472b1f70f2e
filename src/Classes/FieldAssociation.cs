using System;
using System.Linq;
using System.Xml.Serialization;

namespace FieldUpdater.Classes
{
    /// <summary>
    /// A field association object, holds the parent field to use as the key,
    /// the name of the target field, the name of the connecting field and the connection type.
    /// </summary>
    [Serializable]
    public class FieldAssociation
    {
        public string ParentFieldName { get; set; }
        public string ChildFieldName { get; set; }
        public string ConnectingFieldName { get; set; }
        public ConnectionTypes ConnectionType { get; set; }

        /// <summary>
        /// Derived from ConnectionType and read-only, so XmlSerializer skips it and it is never
        /// stored in the saved XML.
        /// </summary>
        public string ConnectionTypeString
        {
            get
            {
                return GetConnectionTypeString(ConnectionType);
            }
        }


        public override string ToString()
        {
            return Global.SerializeObject(this);
        }

        public static FieldAssociation FromString(string xmlString)
        {
            return Global.DeserializeObject<FieldAssociation>(xmlString);
        }

        /// <summary>
        /// Enum.Parse is case-sensitive and throws ArgumentException for a name that is not a
        /// ConnectionTypes member.
        /// </summary>
        public static string GetConnectionTypeString(string connectionType)
        {
            return GetConnectionTypeString((ConnectionTypes)Enum.Parse(typeof(ConnectionTypes), connectionType));
        }

        public static string GetConnectionTypeString(ConnectionTypes connectionType)
        {
            switch (connectionType)
            {
                case ConnectionTypes.SharePointLookup: return "Lookup";
                case ConnectionTypes.Oracle: return "Oracle";
                case ConnectionTypes.DateDay: return "Day in the week";
                // Types without their own label fall back to the enum name.
                default: return connectionType.ToString();
            }
        }
    }
}
