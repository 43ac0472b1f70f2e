/*
 * Reads and writes a list's association definitions. They are stored as serialized XML in a
 * property of the list's root folder. The list is looked up by its id in the current SharePoint
 * web, and only when it is first needed.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebControls;

namespace FieldUpdater.Classes
{
	public class ListDAL
	{
		public Guid ListID { get; set; }
		public SPList List
		{
			get
			{
				// Resolved once per instance through SPContext, so this needs a current SharePoint
				// request.
				if (m_List == null)
					m_List = SPContext.Current.Web.Lists[ListID];
				return m_List;
			}
		}

		SPList m_List = null;

		private const string PropertyName = "FieldAssociationDefinitions";


		public ListDAL(Guid listID)
		{
			this.ListID = listID;
		}

		public FieldAssociationCollection GetDefinitions()
		{
			SPList list = List;
			if ( list.RootFolder.Properties.ContainsKey( PropertyName ) )
				return FieldAssociationCollection.FromString( (string)list.RootFolder.Properties[ PropertyName ] );
			// When no property is stored, an empty collection is returned instead of null.
			return new FieldAssociationCollection();
		}

        /// <summary>
        /// Stores serialized list of associations into a property of the list's root folder
        /// </summary>
		public void SaveDefinitions( FieldAssociationCollection definitions )
		{
			string value = definitions.ToString();
			SPList list = List;
			SPFolder root = list.RootFolder;
			root.Properties[PropertyName] = value;
			root.Update();
		}
	}
}
