/*
 * Returns all messages by passing the call straight to the static MessageConnector, with no
 * filtering or caching.
 */
using System.Collections.Generic;
using Garlezo.Inspections.Device.Data.Connectors;
using Garlezo.Inspections.Device.Domain.Entities;
using Garlezo.Inspections.Device.Business.Interfaces;

namespace Garlezo.Inspections.Device.Business.Providers
{
    public class MessageProvider : IMessageProvider
    {
        public List<Message> Get()
        {
            return MessageConnector.Get();
        }
    }
}
