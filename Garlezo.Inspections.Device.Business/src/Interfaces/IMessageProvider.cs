/*
 * Declares one parameterless member that returns all messages as a list.
 */
using Garlezo.Inspections.Device.Domain.Entities;
using System.Collections.Generic;

namespace Garlezo.Inspections.Device.Business.Interfaces
{
    public interface IMessageProvider
    {
        List<Message> Get();
    }
}
