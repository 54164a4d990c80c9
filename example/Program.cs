/*
 * Takes a company id and an XML file path from the command line and creates the tables from
 * schema.sql when ArchivoRUTEmisorMail is absent. It stores the file's bytes as a new file row
 * with Ok 0 under a number from getarchivorutemisorid. It then runs the import procedure on that
 * row and prints the number and the imported issuers, ordered by document number.
 */
using GeneXus.Programs;
using Microsoft.Data.Sqlite;
using System;
using System.IO;

// The application's part around the two procedures: usage is Example <company id> <XML file>.
// The database is the one that GX_DEFAULT_CONNECTION names.
long empresaId = long.Parse(args[0]);
using SqliteConnection connection = new SqliteConnection(Environment.GetEnvironmentVariable("GX_DEFAULT_CONNECTION"));
connection.Open();
SqliteCommand command = new SqliteCommand("SELECT count(*) FROM sqlite_master WHERE name = 'ArchivoRUTEmisorMail'", connection);
// A count of 0 means the table is absent, so the schema runs only on a first use of the database.
if ((long)command.ExecuteScalar() == 0)
	new SqliteCommand(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "schema.sql")), connection).ExecuteNonQuery();

// The number is taken before the insert; the tests expect the company's highest number plus one,
// e.g. files 3 and 7 give 8, or 1 for a company with none.
long archivoId = new getarchivorutemisorid().executeUdp(empresaId);
command = new SqliteCommand("INSERT INTO [ArchivoRUTEmisorMail] ([EmpresaId], [ArchivoRUTEmisorMailId], [ArchivoRUTEmisorArchivo], [ArchivoRUTEmisorOk]) VALUES (@EmpresaId, @ArchivoRUTEmisorMailId, @ArchivoRUTEmisorArchivo, 0)", connection);
command.Parameters.AddWithValue("@EmpresaId", empresaId);
command.Parameters.AddWithValue("@ArchivoRUTEmisorMailId", archivoId);
command.Parameters.AddWithValue("@ArchivoRUTEmisorArchivo", File.ReadAllBytes(args[1]));
command.ExecuteNonQuery();

// This connection holds no transaction, so the inserted row is already committed when the
// procedure reads the file from it.
new prcimportarrutemisormaillist().execute(empresaId, archivoId);
Console.WriteLine("File number " + archivoId);
using SqliteDataReader reader = new SqliteCommand("SELECT [eFacRUTEmisorDocNro], [eFacRUTEmisorDenominacion], [eFacRUTEmisorFchIni], [eFacRUTEmisorMail] FROM [eFacRUTEmisorMailList] ORDER BY [eFacRUTEmisorDocNro]", connection).ExecuteReader();
while (reader.Read())
	Console.WriteLine(string.Join(" | ", reader.GetString(0), reader.GetString(1), reader.GetString(2), reader.GetString(3)));
