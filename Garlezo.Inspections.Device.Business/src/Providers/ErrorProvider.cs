/*
 * Logs an exception by passing only its stack trace to ErrorConnector; the message is not stored.
 */
using System;
using Garlezo.Inspections.Device.Business.Interfaces;
using Garlezo.Inspections.Device.Data.Connectors;

namespace Garlezo.Inspections.Device.Business.Providers
{
    public class ErrorProvider : IErrorProvider
    {
        public void WriteErrorToDB(Exception ex)
        {
            ErrorConnector.WriteErrorToDb(ex.StackTrace);
        }
    }
}
