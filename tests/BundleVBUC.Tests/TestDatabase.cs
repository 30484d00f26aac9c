/*
 * Builds throwaway SQLite database files for the data control tests and returns their paths.
 */
using System;
using System.IO;
using Microsoft.Data.Sqlite;

namespace Miberia.Web.BundleVBUC.Tests
{
    internal static class TestDatabase
    {
        /// <summary>
        /// Makes a SQLite file with a People table (Name, Age) holding the given rows.
        /// </summary>
        public static string Create(params (string Name, long Age)[] people)
        {
            // A new GUID per call gives each test its own file, so tests never see each other's
            // rows.
            var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".db");
            // Disposing the connection before returning lets the caller open the file itself.
            using (var connection = new SqliteConnection("Data Source=" + path))
            {
                connection.Open();
                var command = connection.CreateCommand();
                command.CommandText = "CREATE TABLE People (Name TEXT NOT NULL, Age INTEGER)";
                command.ExecuteNonQuery();
                command.CommandText = "INSERT INTO People VALUES ($name, $age)";
                foreach (var person in people)
                {
                    // The one command is reused for every row, so its parameters are cleared
                    // first; otherwise the names would be added twice.
                    command.Parameters.Clear();
                    command.Parameters.AddWithValue("$name", person.Name);
                    command.Parameters.AddWithValue("$age", person.Age);
                    command.ExecuteNonQuery();
                }
            }
            return path;
        }
    }
}
