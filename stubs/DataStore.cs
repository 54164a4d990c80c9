// Stand-in for the GeneXus .NET data layer on SQL Server: the data stores, the data-store provider
// and its cursors, with only the members that src/ calls. The cursors' SQL runs on SQLite.
using GeneXus.Application;
using Microsoft.Data.Sqlite;
using System;
using System.IO;
using System.Text.RegularExpressions;

namespace GeneXus.Data
{
	public static class DataStoreUtil
	{
		// The Default data store's connection string comes from the GX_DEFAULT_CONNECTION setting.
		public static void LoadDataStores( IGxContext context )
		{
			((GxContext)context).DataStores["Default"] = new GeneXus.Data.NTier.GxDataStore(Environment.GetEnvironmentVariable("GX_DEFAULT_CONNECTION"));
		}
	}
}

namespace GeneXus.Data.NTier
{
	public enum GxErrorMask { GX_NOMASK = 1, GX_MASKLOOPLOCK = 2 }

	public interface IGxDataStore
	{
		GxSmartCacheProvider SmartCacheProvider { get; }
	}

	public class GxSmartCacheProvider
	{
		// No query results are cached here, so none go stale.
		public void SetUpdated( string table )
		{
		}
	}

	public class GxDataStore : IGxDataStore
	{
		public string ConnectionString;
		private SqliteConnection connection;
		private SqliteTransaction transaction;
		public GxSmartCacheProvider SmartCacheProvider { get; } = new GxSmartCacheProvider();

		public GxDataStore( string connectionString ) => ConnectionString = connectionString;

		// The connection opens at its first command, and its work stays in one transaction until
		// Commit; Close drops what was not committed.
		public SqliteCommand Command( string sql )
		{
			if (connection == null)
			{
				connection = new SqliteConnection(ConnectionString);
				connection.Open();
			}
			transaction ??= connection.BeginTransaction(true);
			return new SqliteCommand(sql, connection, transaction);
		}

		public void Commit( )
		{
			transaction?.Commit();
			transaction = null;
		}

		public void Close( )
		{
			connection?.Dispose();
			connection = null;
			transaction = null;
		}
	}

	public interface ICursor
	{
		int Status { get; }
		void Execute( GxDataStore ds, IDataStoreHelper helper, int cursor, Object[] parms, Object[] buf );
	}

	public interface IFieldGetter
	{
		long getLong( int col );
		short getShort( int col );
		string getBLOBFile( int col, string extension, string name );
	}

	public interface IFieldSetter
	{
		void SetParameter( int index, Object value );
	}

	public interface IDataStoreHelper
	{
		ICursor[] getCursors( );
		void getResults( int cursor, IFieldGetter rslt, Object[] buf );
		void setParameters( int cursor, IFieldSetter stmt, Object[] parms );
	}

	public class DataStoreHelperBase
	{
	}

	public interface IDataStoreProvider
	{
		void execute( int cursor, Object[] parms );
		int getStatus( int cursor );
		void close( int cursor );
	}

	public class DataStoreProvider : IDataStoreProvider
	{
		private GxDataStore ds;
		private IDataStoreHelper helper;
		private ICursor[] cursors;
		private Object[][] buffers;

		public DataStoreProvider( IGxContext context, IDataStoreHelper helper, Object[][] buffers )
		{
			ds = (GxDataStore)context.GetDataStore("Default");
			this.helper = helper;
			this.buffers = buffers;
			cursors = helper.getCursors();
		}

		public void execute( int cursor, Object[] parms ) => cursors[cursor].Execute(ds, helper, cursor, parms, buffers[cursor]);

		// 0: done; 1: an insert met a duplicate key; 101: no row.
		public int getStatus( int cursor ) => cursors[cursor].Status;

		// A cursor keeps nothing open after it runs.
		public void close( int cursor )
		{
		}
	}
}

namespace GeneXus.Data.NTier.ADO
{
	public class CursorDef
	{
		public string Stmt;
		public Object[] Parms;

		public CursorDef( string name, string stmt, bool hold, GxErrorMask errMask, bool ignored1, IDataStoreHelper helper, Object[] parms, int ignored2, int ignored3, bool ignored4, bool ignored5 ) : this(name, stmt, errMask, parms)
		{
		}

		// What SQLite lacks of SQL Server's SQL is rewritten: lock hints dropped, TOP made LIMIT.
		public CursorDef( string name, string stmt, GxErrorMask errMask, Object[] parms )
		{
			Stmt = Regex.Replace(stmt, @" WITH \((NOLOCK|UPDLOCK)\)", "");
			Match top = Regex.Match(Stmt, @"^SELECT TOP (\d+) ");
			if (top.Success)
				Stmt = "SELECT " + Stmt.Substring(top.Length) + " LIMIT " + top.Groups[1].Value;
			Parms = parms;
		}
	}

	public abstract class Cursor : ICursor, IFieldGetter, IFieldSetter
	{
		private CursorDef def;
		protected SqliteCommand command;
		protected SqliteDataReader reader;
		public int Status { get; private set; }

		protected Cursor( CursorDef def ) => this.def = def;

		public void Execute( GxDataStore ds, IDataStoreHelper helper, int cursor, Object[] parms, Object[] buf )
		{
			using (command = ds.Command(def.Stmt))
			{
				helper.setParameters(cursor, this, parms);
				Status = Run(helper, cursor, buf);
			}
		}

		protected abstract int Run( IDataStoreHelper helper, int cursor, Object[] buf );

		// Values bind by position to the parameter definitions' names.
		public void SetParameter( int index, Object value ) => command.Parameters.AddWithValue((string)((Object[])def.Parms[index - 1])[0], value);

		public long getLong( int col ) => reader.GetInt64(col - 1);

		public short getShort( int col ) => reader.GetInt16(col - 1);

		// The column's bytes go to a new temporary file with the given extension.
		public string getBLOBFile( int col, string extension, string name )
		{
			string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + "." + extension);
			File.WriteAllBytes(path, reader.GetFieldValue<byte[]>(col - 1));
			return path;
		}
	}

	// Reads the first row of its query into the buffers; the procedures read no more.
	public class ForEachCursor : Cursor
	{
		public ForEachCursor( CursorDef def ) : base(def)
		{
		}

		protected override int Run( IDataStoreHelper helper, int cursor, Object[] buf )
		{
			using (reader = command.ExecuteReader())
			{
				if (!reader.Read())
					return 101;
				helper.getResults(cursor, this, buf);
				return 0;
			}
		}
	}

	public class UpdateCursor : Cursor
	{
		public UpdateCursor( CursorDef def ) : base(def)
		{
		}

		// SQLite's primary-key and unique constraint errors are a duplicate key: status 1.
		protected override int Run( IDataStoreHelper helper, int cursor, Object[] buf )
		{
			try
			{
				command.ExecuteNonQuery();
				return 0;
			}
			catch (SqliteException e) when (e.SqliteExtendedErrorCode == 1555 || e.SqliteExtendedErrorCode == 2067)
			{
				return 1;
			}
		}
	}
}
