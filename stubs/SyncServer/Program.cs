// Stand-in for the back-office sync web service: starts the replacement on 127.0.0.1.
namespace Garlezo.Inspections.SyncServer
{
    using System;
    using System.IO;

    public static class Program
    {
        /// <summary>
        /// mono SyncServer.exe PORT [DATAFOLDER]. The data folder (default: "data" next to the exe)
        /// holds the store BackOffice.s3db, made on first start from the device schema and the sample
        /// data, and one database file per open session.
        /// </summary>
        public static int Main(string[] args)
        {
            int port;
            if (args.Length < 1 || !int.TryParse(args[0], out port))
            {
                Console.Error.WriteLine("usage: mono SyncServer.exe PORT [DATAFOLDER]");
                return 2;
            }

            var dataFolder = args.Length > 1 ? args[1] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data");
            new SoapHost(new BackOffice(dataFolder)).Run(port);
            return 0;
        }
    }
}
