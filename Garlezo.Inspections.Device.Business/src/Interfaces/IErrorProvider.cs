/*
 * Declares one member that records an exception in the database.
 */
using System;

namespace Garlezo.Inspections.Device.Business.Interfaces
{
    public interface IErrorProvider
    {
        void WriteErrorToDB(Exception ex);
    }
}
