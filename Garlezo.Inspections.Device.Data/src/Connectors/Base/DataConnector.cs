/*
 * Builds the SQLite connection strings for three separate database files in the user's Documents
 * folder: the main inspections store, a sync store and an image store. Subclasses read these
 * protected properties to open their own connections. Each read rebuilds the string, and all three
 * turn on pooling with up to 100 connections.
 */
using System;
using System.IO;

namespace Garlezo.Inspections.Device.Data.Connectors.Base
{
    public class DataConnector
    {
        #region Properties

        /// <summary>
        /// Gets the ConnectionString.
        /// </summary>
        protected static string ConnectionString
        {
            get
            {
                // Path.Combine joins the Documents folder path and the file name into the Data
                // Source value.
                return string.Format("Data Source={0}; Pooling=True;Max Pool Size=100;", Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "Inspections.s3db"));
            }
        }

        /// <summary>
        /// Gets the ConnectionString for the Sync Database.
        /// </summary>
        protected static string ConnectionStringForSync
        {
            get
            {
                return string.Format("Data Source={0}; Pooling=True;Max Pool Size=100;", Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "InspectionsForSync.s3db"));

            }
        }

        /// <summary>
        /// Gets the ConnectionString for the Image Database.
        /// </summary>
        protected static string ConnectionStringForImages
        {
            get
            {
                return string.Format("Data Source={0}; Pooling=True;Max Pool Size=100;", Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "Inspections-Images.s3db"));

            }
        }

        #endregion Properties
    }
}
