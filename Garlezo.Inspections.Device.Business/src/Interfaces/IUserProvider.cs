/*
 * Declares a parameterless list of User and a lookup of one User by int id.
 */
using System.Collections.Generic;
using Garlezo.Inspections.Device.Domain.Entities;

namespace Garlezo.Inspections.Device.Business.Interfaces
{
    public interface IUserProvider
    {
        List<User> Get();

        User GetById(int userId);
    }
}
