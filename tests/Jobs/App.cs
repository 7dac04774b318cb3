using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading;
using Device;
using Garlezo.Inspections.SyncServer;
using Mono.Data.Sqlite;
using Xunit;

namespace Garlezo.Inspections.Device.Tests.Jobs
{
	/// <summary>
	/// Drives the app in the phone host, in this process, against the sync server replacement on
	/// the port that the app's config.xml names. Each test starts a fresh device with a device id
	/// of its own, so the server's store (kept for the whole run) knows it as a new device.
	/// </summary>
	public static class App
	{
		const int Port = 8085;
		static readonly string storeFolder = Path.Combine(TestDatabase.Folder, "backoffice");
		static Thread server;

		public static string StorePath
		{
			get { return Path.Combine(storeFolder, "BackOffice.s3db"); }
		}

		/// <summary>
		/// A phone as it comes new: no databases, no preferences, a device id never seen; the
		/// server's store holds the sample data again.
		/// </summary>
		public static Phone Fresh()
		{
			StartServer();
			SqliteConnection.ClearAllPools();
			File.Copy(StorePath + ".sample", StorePath, true);
			foreach (var file in Directory.GetFiles(TestDatabase.Folder, "*.s3db"))
			{
				File.Delete(file);
			}
			var preferences = Path.Combine(TestDatabase.Folder, "shared_prefs");
			if (Directory.Exists(preferences))
			{
				Directory.Delete(preferences, true);
			}
			Environment.SetEnvironmentVariable("DEVICE_SERIAL", "TEST-" + Guid.NewGuid().ToString("N"));
			Environment.SetEnvironmentVariable("CAMERA_IMAGE", null);

			var phone = new Phone();
			phone.Start();
			return phone;
		}

		/// <summary>
		/// A fresh phone that has done its first full sync (naming the device) and is back on the
		/// sign-in screen, with the sample users, rooms and inspections.
		/// </summary>
		public static Phone Synced()
		{
			var phone = Fresh();
			phone.Command("tap syncTextView");
			Assert.Contains("#NameDeviceEditText", phone.Command("wait"));
			phone.Command("type NameDeviceEditText Test tablet");
			phone.Command("tap ContinueButton");
			Assert.Contains("Sync Successful", phone.Command("wait"));
			Assert.Contains("[UserSelection]", phone.Command("tap ContinueButton"));
			return phone;
		}

		/// <summary>
		/// A synced phone signed in as the first sample user, showing Main once the back-office
		/// message that follows a sync is read.
		/// </summary>
		public static Phone SignedIn()
		{
			var phone = Synced();
			Assert.StartsWith("[Main] dialog", phone.Command("tap userListView 0"));
			Assert.StartsWith("[Main]\n", phone.Command("tap okMessagebutton"));
			return phone;
		}

		/// <summary>
		/// Signed in, the due row tapped and Inspect pressed: the inspection's edit screen.
		/// </summary>
		public static Phone Inspecting(int row)
		{
			var phone = SignedIn();
			phone.Command($"tap dueList {row}");
			phone.Command("tap InspectButton");
			Assert.StartsWith("[InspectionReviewEdit]", phone.Command("wait"));
			return phone;
		}

		/// <summary>
		/// The shown rows of a list on the screen text, each as its lines.
		/// </summary>
		public static List<string> Rows(string screen, string list)
		{
			var rows = new List<string>();
			var lines = screen.Split('\n');
			var start = Array.FindIndex(lines, l => l.TrimStart().StartsWith($"#{list} "));
			for (var i = start + 1; start >= 0 && i < lines.Length && Indent(lines[i]) > Indent(lines[start]); i++)
			{
				if (Indent(lines[i]) == Indent(lines[start]) + 2)
				{
					rows.Add(string.Empty);
				}
				else
				{
					rows[rows.Count - 1] += lines[i] + "\n";
				}
			}

			return rows;
		}

		private static int Indent(string line)
		{
			return line.Length - line.TrimStart().Length;
		}

		static void StartServer()
		{
			if (server != null)
			{
				return;
			}
			if (Directory.Exists(storeFolder))
			{
				Directory.Delete(storeFolder, true);
			}
			var backOffice = new BackOffice(storeFolder);
			File.Copy(StorePath, StorePath + ".sample");
			server = new Thread(() => new SoapHost(backOffice).Run(Port)) { IsBackground = true };
			server.Start();
			Thread.Sleep(500);
		}

		/// <summary>
		/// The app's stored preference of that name ("" when it has none).
		/// </summary>
		public static string Preference(string key)
		{
			var file = Path.Combine(TestDatabase.Folder, "shared_prefs", "default_preferences.xml");
			return Regex.Match(File.ReadAllText(file), $"<string name=\"{key}\">([^<]*)</string>").Groups[1].Value;
		}

		public static object Store(string sql, params object[] values)
		{
			return TestDatabase.ScalarAt(StorePath, sql, values);
		}

		public static object Device(string sql, params object[] values)
		{
			return TestDatabase.Scalar(sql, values);
		}
	}
}
