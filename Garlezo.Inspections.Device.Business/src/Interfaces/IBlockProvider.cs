/*
 * Declares one lookup that returns blocks for an area id and a parent id.
 */
using Garlezo.Inspections.Device.Domain.Entities;
using System.Collections.Generic;

namespace Garlezo.Inspections.Device.Business.Interfaces
{
    public interface IBlockProvider
    {
        List<Block> GetBlocks(int areaId, int parentId);
    }
}
