/*
 * Loads the Site entity from the local SQLite database by reading every column of the Site table
 * and letting SiteFactory build the object from the reader.
 */
namespace Garlezo.Inspections.Device.Data.Connectors
{
	using System.Threading;
	using Base;
	using Domain.Entities;
	using Factories;
	using Mono.Data.Sqlite;

	/// <summary>
	/// Site connector.
	/// </summary>
	public class SiteConnector : DataConnector
	{

		/// <summary>
		/// Gets the Site entity.
		/// </summary>
		/// <returns>The site.</returns>
		public static Site Get()
        {
            // Up to four attempts are made, 500 ms apart; a fourth failure throws a new
            // SqliteException and the caught exception is dropped.
            for (var attempt = 0; attempt < 4; attempt++)
            {
			    try
			    {
			        Site site;

			        using (var connection = new SqliteConnection(ConnectionString))
			        {
			            connection.Open();

			            // There is no WHERE clause, so when the table holds several rows,
			            // SiteFactory.Parse decides which one becomes the Site.
			            using (var command = new SqliteCommand(" SELECT * FROM Site;", connection))
			            {
			                using (var reader = command.ExecuteReader())
			                {
			                    site = SiteFactory.Parse(reader);

			                    reader.Close();
			                }
			            }

			            connection.Close();
			        }
			        
			        return site;
			    }
			    catch
			    {
			        if (attempt == 3) { throw new SqliteException();}
                    Thread.Sleep(500);
            	}
            }

            return default(Site);
        }

	}
}
