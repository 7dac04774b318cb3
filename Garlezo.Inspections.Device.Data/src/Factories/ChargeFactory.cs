/*
 * Maps charge rows from a SQLite reader into two shapes: Charge through Parse and ParseList, and
 * ChargeBasicDetails through ParseListBasicDetails. Both read every remaining row and turn most
 * empty columns into defaults rather than failing.
 */
using Garlezo.Inspections.Device.Domain.Entities;

using Mono.Data.Sqlite;

using System;

using System.Collections.ObjectModel;
using System.Data.Common;

namespace Garlezo.Inspections.Device.Data.Factories
{
	/// <summary>
	/// Turns task and charge rows into Charge entities.
	/// </summary>
	class ChargeFactory
	{
		public static Charge Parse(SqliteDataReader dataReader)
		{
			if (dataReader.HasRows == false)
			{
				return new Charge();
			}

			// ParseList reads all the rows to return one, so the reader is exhausted afterwards.
			return ParseList(dataReader)[0];
		}

		public static Collection<Charge> ParseList(SqliteDataReader dataReader)
		{
			var charges = new Collection<Charge>();
			
			while (dataReader.Read())
			{
				// An empty ChargeId becomes Guid.Empty. Name uses TaskName when it is set, then
				// ActionName if that column exists, and otherwise an empty string. An empty
				// ChargeAmount gives an Amount of 0.00 but an AmountSummary of "N/A", while a
				// stored amount appears in AmountSummary as its raw text. An empty ChargeQuantity
				// counts as 1.
				var charge = new Charge
				                 {
					                 Id = Guid.Parse(!string.IsNullOrEmpty(Convert.ToString(dataReader["ChargeId"])) ? Convert.ToString(dataReader["ChargeId"]) : Convert.ToString(Guid.Empty)),
					                 Name =	!string.IsNullOrEmpty(Convert.ToString(dataReader["TaskName"])) ? Convert.ToString(dataReader["TaskName"]) : dataReader.HasColumn("ActionName") ? Convert.ToString(dataReader["ActionName"]) : string.Empty,
					                 Description = Convert.ToString(dataReader["TaskDescription"]),
					                 Amount = string.IsNullOrEmpty(dataReader["ChargeAmount"].ToString()) ? 0.00m : Convert.ToDecimal(dataReader["ChargeAmount"]),
					                 AmountSummary = string.IsNullOrEmpty(dataReader["ChargeAmount"].ToString()) == true ? "N/A" : $"{dataReader["ChargeAmount"]}",
					                 Quantity = string.IsNullOrEmpty(dataReader["ChargeQuantity"].ToString()) ? 1 : Convert.ToInt32(dataReader["ChargeQuantity"])
				                 };
				
				
				charges.Add(charge);
			}

			return charges;
		}
		
		/// <summary>
		/// Turns rows into ChargeBasicDetails, which also carry the sync state and the review they
		/// belong to.
		/// </summary>
		public static Collection<ChargeBasicDetails> ParseListBasicDetails(SqliteDataReader dataReader)
		{
			var chargeDetailsList = new Collection<ChargeBasicDetails>();
			
			while (dataReader.Read())
			{
				// IsSynced is true only when the column exists and its text, lower-cased, equals
				// "true", so "True" passes but 1 does not. ReviewID has no fallback: an empty
				// value makes Guid.Parse throw a FormatException.
				var chargeDetails = new ChargeBasicDetails
				{
					Id = Guid.Parse(!string.IsNullOrEmpty(Convert.ToString(dataReader["ChargeId"])) ? Convert.ToString(dataReader["ChargeId"]) : Convert.ToString(Guid.Empty)),
					Name =	!string.IsNullOrEmpty(Convert.ToString(dataReader["ChargeName"])) ? Convert.ToString(dataReader["ChargeName"]) : string.Empty,
					Description = Convert.ToString(dataReader["Description"]),
					Amount = string.IsNullOrEmpty(dataReader["ChargeAmount"].ToString()) ? 0.00m : Convert.ToDecimal(dataReader["ChargeAmount"]),
					Quantity = string.IsNullOrEmpty(dataReader["ChargeQuantity"].ToString()) ? 1 : Convert.ToInt32(dataReader["ChargeQuantity"]),
					IsSynced = (dataReader.HasColumn("IsSynced") && dataReader["IsSynced"].ToString().ToLower() == "true"),
					ReviewId = Guid.Parse(Convert.ToString(dataReader["ReviewID"]))
				};
				
				
				chargeDetailsList.Add(chargeDetails);
			}

			return chargeDetailsList;
		}
	}
}
