// A plain stand-in for Unity's Relay service (Unity.Services.Relay) so these scripts run here: an
// allocation with a random id and a join code for it. No network is used.
using System;
using System.Threading.Tasks;
using Unity.Services.Relay.Models;

namespace Unity.Services.Relay.Models
{
    public class Allocation
    {
        public Guid AllocationId { get; } = Guid.NewGuid();
    }

    public class JoinAllocation : Allocation { }
}

namespace Unity.Services.Relay
{
    public class RelayService
    {
        public static RelayService Instance { get; } = new();

        public Task<Allocation> CreateAllocationAsync(int maxConnections) => Task.FromResult(new Allocation());

        public Task<string> GetJoinCodeAsync(Guid allocationId) => Task.FromResult(allocationId.ToString("N")[..6].ToUpper());

        public Task<JoinAllocation> JoinAllocationAsync(string joinCode) => Task.FromResult(new JoinAllocation());
    }
}
