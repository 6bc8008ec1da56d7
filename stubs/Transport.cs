// A plain stand-in for Unity's Transport package (Unity.Networking.Transport.Relay) so these
// scripts run here: the relay server data a transport is given. No network is used.
using System;
using Unity.Services.Relay.Models;

namespace Unity.Networking.Transport.Relay
{
    public struct RelayServerData
    {
        public Guid AllocationId;
        public string ConnectionType;

        public RelayServerData(Allocation allocation, string connectionType)
        {
            AllocationId = allocation.AllocationId;
            ConnectionType = connectionType;
        }
    }
}
