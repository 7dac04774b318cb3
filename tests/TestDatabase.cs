using System;
using System.Collections.Generic;
using System.IO;
using Mono.Data.Sqlite;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Garlezo.Inspections.Device.Tests
{
	/// <summary>
	/// Makes the device databases afresh from the seed SQL in the scratch home folder that
	/// tests.runsettings names, where the connectors look for them.
	/// </summary>
	public static class TestDatabase
	{
		/// <summary>
		/// Student 40's allocation 20 to Room 1 (30) in block Oak (50), and inspection 10 of
		/// academic year 1.
		/// </summary>
		public const string Allocation = @"
INSERT INTO Application VALUES (20, 30, 40, NULL);
INSERT INTO ResidentialRoom VALUES (30, 'Room 1', 50, NULL, 1);
INSERT INTO Block (blockId, name) VALUES (50, 'Oak');
INSERT INTO Student (KxStudentId, StudentId) VALUES (40, 'S1');
INSERT INTO AcademicYear (academicYearId, name) VALUES (1, '2024');
INSERT INTO Inspection VALUES (10, 'Spring', NULL, NULL, 1, 1);
";

		public static string Folder
		{
			get { return Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments); }
		}

		public static void Reset()
		{
			Directory.CreateDirectory(Folder);
			Load("Inspections.s3db", "Inspections.sql");
			Load("Inspections-Images.s3db", "Inspections-Images.sql");
		}

		static void Load(string database, string script)
		{
			var sql = File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, script));
			using (var connection = Open(database))
			{
				var tables = new List<string>();
				using (var command = new SqliteCommand("SELECT name FROM sqlite_master WHERE type = 'table'", connection))
				using (var reader = command.ExecuteReader())
				{
					while (reader.Read())
					{
						tables.Add(reader.GetString(0));
					}
				}
				foreach (var table in tables)
				{
					Execute(connection, "DROP TABLE [" + table + "]");
				}
				Execute(connection, sql);
			}
		}

		public static SqliteConnection Open(string database = "Inspections.s3db")
		{
			var connection = new SqliteConnection("Data Source=" + Path.Combine(Folder, database));
			connection.Open();
			return connection;
		}

		public static void Execute(SqliteConnection connection, string sql)
		{
			using (var command = new SqliteCommand(sql, connection))
			{
				command.ExecuteNonQuery();
			}
		}

		/// <summary>
		/// Runs sql on the main database with values bound as @p0, @p1, ...
		/// </summary>
		public static void Execute(string sql, params object[] values)
		{
			using (var connection = Open())
			using (var command = Command(connection, sql, values))
			{
				command.ExecuteNonQuery();
			}
		}

		public static object Scalar(string sql, params object[] values)
		{
			return ScalarIn("Inspections.s3db", sql, values);
		}

		public static object ScalarIn(string database, string sql, params object[] values)
		{
			return ScalarAt(Path.Combine(Folder, database), sql, values);
		}

		/// <summary>
		/// The first value sql gives on the database file at path, with values bound as @p0, @p1, ...
		/// </summary>
		public static object ScalarAt(string path, string sql, params object[] values)
		{
			using (var connection = new SqliteConnection("Data Source=" + path))
			{
				connection.Open();
				using (var command = Command(connection, sql, values))
				{
					return command.ExecuteScalar();
				}
			}
		}

		static SqliteCommand Command(SqliteConnection connection, string sql, object[] values)
		{
			var command = new SqliteCommand(sql, connection);
			for (var i = 0; i < values.Length; i++)
			{
				command.Parameters.AddWithValue("@p" + i, values[i]);
			}
			return command;
		}
	}
}
