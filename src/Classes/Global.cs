/*
 * Converts objects to XML strings and back with XmlSerializer, going through UTF-8 bytes in a
 * memory stream. It also joins strings with a delimiter, which is used to build choice lists and
 * column lists. The association classes use this round trip to store themselves as text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace FieldUpdater.Classes
{
    public static class Global
    {
        public static string SerializeObject<FType>(FType pObject)
        {
            // Any failure is written to the console and returns null instead of throwing, so
            // callers can get null back.
            try
            {
                MemoryStream memoryStream = new MemoryStream();
                XmlSerializer xs = new XmlSerializer(typeof(FType));
                XmlTextWriter xmlTextWriter = new XmlTextWriter(memoryStream, Encoding.UTF8);
                xs.Serialize(xmlTextWriter, pObject);
                return UTF8ByteArrayToString(memoryStream.ToArray());
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
                return null;
            }
        }

        public static FType DeserializeObject<FType>(string pXmlizedString)
        {
            // Unlike SerializeObject, failures here are not caught and reach the caller.
            XmlSerializer xs = new XmlSerializer(typeof(FType));
            MemoryStream memoryStream = new MemoryStream(StringToUTF8ByteArray(pXmlizedString));
            return (FType)xs.Deserialize(memoryStream);
        }

        public static string UTF8ByteArrayToString(Byte[] characters)
        {
            UTF8Encoding encoding = new UTF8Encoding();
            return encoding.GetString(characters);
        }

        public static Byte[] StringToUTF8ByteArray(string pXmlString)
        {
            UTF8Encoding encoding = new UTF8Encoding();
            return encoding.GetBytes(pXmlString);
        }

        public static string GetFieldAssociatedConnecions()
        {
            return string.Format("{0}:Normal,{1}:Oracle", ConnectionTypes.SharePointLookup, ConnectionTypes.Oracle);
        }

        public static string Combine(this IEnumerable<string> str, char delimiter)
        {
            StringBuilder builder = new StringBuilder();
            foreach (string value in str)
            {
                builder.Append(value);
                builder.Append(delimiter);
            }
            // Each value is followed by the delimiter, and TrimEnd then drops every trailing
            // delimiter. For example, "a","b" gives "a,b," and then "a,b". Trailing empty values
            // also vanish: "a","" gives "a,," and then "a".
            return builder.ToString().TrimEnd(delimiter);
        }
    }
}
