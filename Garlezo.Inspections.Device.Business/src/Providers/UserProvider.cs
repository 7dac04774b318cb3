/*
 * Reads users through an injected IUserConnector rather than a static connector, so whoever builds
 * this class decides the data source. Get returns all users and GetById one user, both straight
 * from that connector.
 */
using System.Collections.Generic;
using Garlezo.Inspections.Device.Domain.Entities;
using Garlezo.Inspections.Device.Business.Interfaces;
using Garlezo.Inspections.Device.Data.Interfaces;

namespace Garlezo.Inspections.Device.Business.Providers
{
    public class UserProvider : IUserProvider
    {
        private readonly IUserConnector userConnector;

        /// <summary>
        /// Stores the connector exactly as given; every later call uses this one instance.
        /// </summary>
        public UserProvider (IUserConnector userConnector)
        {
            this.userConnector = userConnector;
        }

        public List<User> Get()
        {
            return userConnector.Get();
        }

        public User GetById(int userId)
        {
            return userConnector.GetById(userId);
        }
    }
}
