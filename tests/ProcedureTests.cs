/*
 * xUnit tests for the number lookup and the list import, each on a new SQLite file that TestDb
 * builds from schema.sql plus seed rows and points GX_DEFAULT_CONNECTION at. The procedures run
 * against that setting, and the assertions read the results back over separate connections, so
 * they see only committed work.
 */
using GeneXus.Application;
using GeneXus.Data;
using GeneXus.Data.NTier;
using GeneXus.Programs;
using Microsoft.Data.Sqlite;
using System;
using System.IO;
using System.Text;
using System.Threading;
using Xunit;

// The Default data store's setting is one for the whole process.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public static class TestDb
{
	public static string Path;

	// A new database from the schema, with the given rows, made the Default data store's.
	public static void Create( string rows, params object[] values )
	{
		Path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), Guid.NewGuid() + ".db");
		// With pooling off, each disposed connection really closes instead of returning to a pool.
		Environment.SetEnvironmentVariable("GX_DEFAULT_CONNECTION", "Data Source=" + Path + ";Pooling=False");
		// Schema and seed rows run as one batch, so values such as a file's bytes bind as @p0.
		Query(File.ReadAllText(System.IO.Path.Combine(AppContext.BaseDirectory, "schema.sql")) + rows, values);
	}

	// Runs SQL with @p0, @p1... on a connection of its own and gives the first value.
	public static object Query( string sql, params object[] values )
	{
		using SqliteConnection connection = new SqliteConnection("Data Source=" + Path + ";Pooling=False");
		connection.Open();
		SqliteCommand command = new SqliteCommand(sql, connection);
		for (int i = 0; i < values.Length; i++)
			command.Parameters.AddWithValue("@p" + i, values[i]);
		// Gives null when the SQL returns no row, which Row and the NotNull checks depend on.
		return command.ExecuteScalar();
	}

	public static IGxContext Context( )
	{
		IGxContext context = new GxContext();
		// The connection string is read from the setting now, so this context keeps this database
		// even if the setting changes later.
		DataStoreUtil.LoadDataStores(context);
		return context;
	}
}

public class NextFileNumberTests
{
	/// <summary>
	/// xUnit makes a new instance per test, so each test gets a fresh database: company 1 has files
	/// 3 and 7, company 2 has file 9.
	/// </summary>
	public NextFileNumberTests( ) => TestDb.Create("INSERT INTO ArchivoRUTEmisorMail VALUES (1, 3, NULL, 1), (1, 7, NULL, 1), (2, 9, NULL, 1);");

	[Fact]
	public void NextNumberIsHighestPlusOneOrOne( )
	{
		Assert.Equal(8, new getarchivorutemisorid().executeUdp(1));
		// Company 5 has no files, and company 2's 9 does not count for it.
		Assert.Equal(1, new getarchivorutemisorid().executeUdp(5));
	}

	[Fact]
	public void CallersContextStaysOpen( )
	{
		IGxContext context = TestDb.Context();
		new getarchivorutemisorid(context).execute(1, out long id);
		Assert.Equal(8, id);
		// Only the open connection still reaches the deleted file; a new one would find no tables.
		File.Delete(TestDb.Path);
		// The same context reuses its still-open connection, so it still finds 7 and gives 8.
		new getarchivorutemisorid(context).execute(1, out id);
		Assert.Equal(8, id);
	}

	[Fact]
	public void SubmittedLookupTakesCallersDatabase( )
	{
		IGxContext context = TestDb.Context();
		// The setting now names a file in a directory that does not exist, so only the caller's
		// copied connection string can open a database.
		Environment.SetEnvironmentVariable("GX_DEFAULT_CONNECTION", "Data Source=" + TestDb.Path + ".missing/x.db");
		// A failure on the pool thread ends the test run.
		new getarchivorutemisorid(context).executeSubmit(1, out long id);
		// The test passes if the process is still running after the background lookup has had time
		// to finish.
		Thread.Sleep(1000);
	}

	[Fact]
	public void HelperCursorGivesHighestRow( )
	{
		long[] empresaId = new long[1], id = new long[1];
		// Cursor 0's buffer is two one-element arrays that getResults fills with the company id
		// and the file number.
		IDataStoreProvider provider = new DataStoreProvider(TestDb.Context(), new prcgetnextarchivorutemisormailid__default(), new Object[][] { new Object[] { empresaId, id } });
		provider.execute(0, new Object[] { 1L });
		Assert.Equal(0, provider.getStatus(0));
		// Of company 1's files 3 and 7, the row with 7 comes back.
		Assert.Equal(new long[] { 1, 7 }, new long[] { empresaId[0], id[0] });
		provider.execute(0, new Object[] { 5L });
		Assert.Equal(101, provider.getStatus(0));
	}
}

public class ImportTests
{
	static byte[] List( params string[] rucs )
	{
		StringBuilder xml = new StringBuilder("<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<RucEmisoresMail xmlns=\"http://cfe.dgi.gub.uy\">");
		// NOMBRE_FANTASIA has no matching item property, so the import must skip it.
		foreach (string ruc in rucs)
			xml.Append("<RucEmisoresMail.RucEmisoresMailItem><RUC>" + ruc + "</RUC><DENOMINACION>N" + ruc + "</DENOMINACION><NOMBRE_FANTASIA>F</NOMBRE_FANTASIA><FECHA_INICIO>2015-03-01</FECHA_INICIO><MAIL>" + ruc + "@cfe.uy</MAIL></RucEmisoresMail.RucEmisoresMailItem>");
		return Encoding.UTF8.GetBytes(xml + "</RucEmisoresMail>");
	}

	static string Row( string ruc ) => (string)TestDb.Query("SELECT eFacRUTEmisorDocNro || '|' || eFacRUTEmisorDenominacion || '|' || eFacRUTEmisorFchIni || '|' || eFacRUTEmisorMail FROM eFacRUTEmisorMailList WHERE eFacRUTEmisorDocNro = @p0", ruc);

	static object Ok( ) => TestDb.Query("SELECT ArchivoRUTEmisorOk FROM ArchivoRUTEmisorMail WHERE EmpresaId = 1 AND ArchivoRUTEmisorMailId = 1");

	[Fact]
	public void ImportAddsItemsAndFlagsFile( )
	{
		TestDb.Create("INSERT INTO ArchivoRUTEmisorMail VALUES (1, 1, @p0, 0);", List("210000000013", "210000000021"));
		new prcimportarrutemisormaillist().execute(1, 1);
		// The start date comes back as text with a midnight time.
		Assert.Equal("210000000013|N210000000013|2015-03-01 00:00:00|210000000013@cfe.uy", Row("210000000013"));
		Assert.NotNull(Row("210000000021"));
		Assert.Equal(1L, Ok());
		// The temporary copy of the stored file is no longer held open.
		Assert.DoesNotContain(Directory.GetFiles("/proc/self/fd"), fd => new FileInfo(fd).LinkTarget?.EndsWith(".tmp") == true);
	}

	[Fact]
	public void RepeatedRucKeepsOthersAndSetsError( )
	{
		// The second RUC is already stored, so its insert meets a duplicate key.
		TestDb.Create("INSERT INTO ArchivoRUTEmisorMail VALUES (1, 1, @p0, 0); INSERT INTO eFacRUTEmisorMailList VALUES ('210000000021', 'Stored', '2010-01-01', 'x');", List("210000000013", "210000000021"));
		IGxContext context = TestDb.Context();
		new prcimportarrutemisormaillist(context).execute(1, 1);
		Assert.Equal(1, context.Gx_err);
		Assert.NotNull(Row("210000000013"));
		// The stored row is kept, not overwritten by the file's item.
		Assert.StartsWith("210000000021|Stored|", Row("210000000021"));
		Assert.Equal(1L, Ok());
	}

	[Fact]
	public void NoFileRowImportsNothing( )
	{
		TestDb.Create("");
		// With no file row for company 1 and file 1, the import adds nothing and throws nothing.
		new prcimportarrutemisormaillist().execute(1, 1);
		Assert.Equal(0L, TestDb.Query("SELECT count(*) FROM eFacRUTEmisorMailList"));
	}

	[Fact]
	public void SubmittedImportCommits( )
	{
		TestDb.Create("INSERT INTO ArchivoRUTEmisorMail VALUES (1, 1, @p0, 0);", List("210000000013", "210000000021"));
		new prcimportarrutemisormaillist().executeSubmit(1, 1);
		// executeSubmit returns before the work is done, so the check polls for up to ten seconds
		// until the committed Ok flag shows.
		Assert.True(SpinWait.SpinUntil(() => Ok() is 1L, 10000));
		Assert.Equal(2L, TestDb.Query("SELECT count(*) FROM eFacRUTEmisorMailList"));
	}
}
