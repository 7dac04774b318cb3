/*
 * Contract that UserConnector implements for reading all users or one user by integer id.
 */
using Garlezo.Inspections.Device.Domain.Entities;

namespace Garlezo.Inspections.Device.Data.Interfaces
{
    using System.Collections.Generic;

    public interface IUserConnector
    {
        List<User> Get();

        User GetById(int userId);

    }
}
