/*
 * Lists blocks for an area and parent id by forwarding both values unchanged to the static
 * BlockConnector, which does all the selection.
 */
using System.Collections.Generic;
using Garlezo.Inspections.Device.Business.Interfaces;
using Garlezo.Inspections.Device.Data.Connectors;
using Garlezo.Inspections.Device.Domain.Entities;

namespace Garlezo.Inspections.Device.Business.Providers
{
    public class BlockProvider : IBlockProvider
    {
        public List<Block> GetBlocks(int areaId, int parentId)
        {
            return BlockConnector.GetBlocks(areaId, parentId);
        }
    }
}
