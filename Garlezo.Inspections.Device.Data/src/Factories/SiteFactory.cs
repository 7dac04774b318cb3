/*
 * Maps SQLite site rows into Site objects with an id, a name and a selective sync flag; Parse
 * returns the first site, or a new one when there are no rows.
 */
using System;
using Garlezo.Inspections.Device.Domain.Entities;
using Mono.Data.Sqlite;
using System.Collections.Generic;
namespace Garlezo.Inspections.Device.Data.Factories
{
	/// <summary>
	/// Site factory.
	/// </summary>
	internal class SiteFactory
	{
		/// <summary>
		/// Parse the specified dataReader.
		/// </summary>
		/// <param name="dataReader">Data reader.</param>
		public static Site Parse(SqliteDataReader dataReader)
		{
			if(!dataReader.HasRows){
				return new Site();
			}

			return ParseList(dataReader)[0];
		}

		public static List<Site> ParseList(SqliteDataReader dataReader)
		{
			var siteList = new List<Site>();
			while(dataReader.Read()){
				Site site = new Site();
                // None of the three columns has a NULL check, so a NULL id or flag makes Convert
                // throw.
                site.Id = System.Convert.ToInt32(dataReader["SiteId"]);
                site.Name = System.Convert.ToString(dataReader["Name"]);
                site.SelectiveSync = System.Convert.ToBoolean(dataReader["selectiveSync"]);
				siteList.Add(site);
			}

			return siteList;
		}
	}
}
