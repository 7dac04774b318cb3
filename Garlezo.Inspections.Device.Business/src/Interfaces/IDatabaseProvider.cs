/*
 * Declares the names of the main and images databases, checks that each exists, and sync steps:
 * stripping data, building hashing input, and preparing the database with an output hash.
 */
using Garlezo.Inspections.Device.Domain.Entities;

namespace Garlezo.Inspections.Device.Business.Interfaces
{
    public interface IDatabaseProvider
    {
        string DatabaseName { get; }

        string ImagesDatabaseName { get; }

        void StripDataForSync();

        string GenerateDataForSyncHashing(string syncConnectionString);

        string PrepareDatabase(out byte[] databaseHash);

        bool DoesDatabaseExist();

        bool DoesImagesDatabaseExist();
    }
}
