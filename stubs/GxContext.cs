// Stand-in for the GeneXus .NET runtime: the context, the procedure base class, the utilities and
// the XML reader, with only the members that src/ calls.
using GeneXus.Data.NTier;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;
using System.Xml.Linq;

namespace GeneXus.Application
{
	public interface IGxContext
	{
		short Gx_err { get; set; }
		IGxDataStore GetDataStore( string id );
		void SetDefaultTheme( string theme );
		void SetSubmitInitialConfig( IGxContext context );
		void CloseConnections( );
		string GetMessage( string id, string lang );
		void CommitDataStores( string callerName );
		string GetPhysicalPath( );
	}

	public class GxContext : IGxContext
	{
		public Dictionary<string, GxDataStore> DataStores = new Dictionary<string, GxDataStore>();
		private string theme;
		public short Gx_err { get; set; }

		public IGxDataStore GetDataStore( string id ) => DataStores[id];

		public void SetDefaultTheme( string theme ) => this.theme = theme;

		// A submitted procedure's own context takes the caller's theme and database.
		public void SetSubmitInitialConfig( IGxContext context )
		{
			GxContext caller = (GxContext)context;
			theme = caller.theme;
			foreach (KeyValuePair<string, GxDataStore> ds in caller.DataStores)
				DataStores[ds.Key].ConnectionString = ds.Value.ConnectionString;
		}

		public void CloseConnections( )
		{
			foreach (GxDataStore ds in DataStores.Values)
				ds.Close();
		}

		// There are no message resources here: the message is its id.
		public string GetMessage( string id, string lang ) => id;

		public void CommitDataStores( string callerName )
		{
			foreach (GxDataStore ds in DataStores.Values)
				ds.Commit();
		}

		public string GetPhysicalPath( ) => AppContext.BaseDirectory;
	}
}

namespace GeneXus.Procedure
{
	public abstract class GXProcedure
	{
		protected GeneXus.Application.IGxContext context;
		protected bool IsMain;

		public abstract void initialize( );

		// Nothing is left to release: cleanup has already closed what the procedure owned.
		public void exitApplication( )
		{
		}
	}
}

namespace GeneXus.Utils
{
	public static class GXUtil
	{
		// Standard error stands in for the system's event log.
		public static void SaveToEventLog( string source, Exception e ) => Console.Error.WriteLine(source + ": " + e);
	}

	public static class StringUtil
	{
		public static string StringReplace( string s, string oldValue, string newValue ) => s.Replace(oldValue, newValue);
	}

	[AttributeUsage(AttributeTargets.Field)]
	public class ObjectCollectionAttribute : Attribute
	{
		public Type ItemType;
	}

	public interface IGxCollection
	{
		int Count { get; }
		object Item( int index );
		void FromXml( string xml, string name );
	}

	public class GxObjectCollection : IGxCollection
	{
		private List<object> items = new List<object>();
		private GeneXus.Application.IGxContext context;
		private XName itemName;
		private Type itemClass;

		// The item elements are named as the item type after its dot, in the given namespace.
		public GxObjectCollection( GeneXus.Application.IGxContext context, string type, string xmlNamespace, string className, string classNamespace )
		{
			this.context = context;
			itemName = XName.Get(type.Substring(type.IndexOf('.') + 1), xmlNamespace);
			itemClass = AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(classNamespace + "." + className)).First(t => t != null);
		}

		public int Count => items.Count;

		public object Item( int index ) => items[index - 1];

		// Each item element's children fill the item's gxTpr_ property of the same name, whatever
		// its case; children without such a property are skipped.
		public void FromXml( string xml, string name )
		{
			items.Clear();
			foreach (XElement element in XElement.Parse(xml).Elements(itemName))
			{
				object item = Activator.CreateInstance(itemClass, context);
				foreach (XElement field in element.Elements())
				{
					PropertyInfo property = itemClass.GetProperty("gxTpr_" + field.Name.LocalName, BindingFlags.IgnoreCase | BindingFlags.Public | BindingFlags.Instance);
					property?.SetValue(item, Convert.ChangeType(field.Value, property.PropertyType, CultureInfo.InvariantCulture));
				}
				items.Add(item);
			}
		}
	}
}

namespace GeneXus.XML
{
	public class GXXMLReader
	{
		private string basePath;
		private XmlReader reader;

		public GXXMLReader( string basePath ) => this.basePath = basePath;

		public void Open( string file ) => reader = XmlReader.Create(Path.Combine(basePath, file));

		// Moves to the next element or text, past declarations, comments and white space.
		public void Read( )
		{
			reader.Read();
			reader.MoveToContent();
		}

		public string ReadRawXML( ) => reader.ReadOuterXml();

		public void Close( ) => reader.Close();
	}
}
