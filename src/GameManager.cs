using System.Collections.Generic;
using Unity.Netcode;
using UnityEngine;

/// <summary>
/// Match state shared by both players: their money, their jokers and who is still in the shop.
/// </summary>
public class GameManager : NetworkBehaviour
{
    public NetworkVariable<int> hostMoney = new(100);
    public NetworkVariable<int> guestMoney = new(100);
    public NetworkVariable<bool> hostInShop = new();
    public NetworkVariable<bool> guestInShop = new();
    public NetworkList<NetworkJoker> hostJokers = new();
    public NetworkList<NetworkJoker> guestJokers = new();

    // Joker cards this player bought, in the order they were bought
    public List<GameObject> PlayerJokers = new();
    public GameObject handInfo;

    public bool isJokerInJokers(int id, bool isHost)
    {
        foreach (NetworkJoker joker in isHost ? hostJokers : guestJokers)
            if (joker.id == id)
                return true;
        return false;
    }

    [ServerRpc(RequireOwnership = false)]
    public void SpendMoneyServerRpc(int cost, bool isHost)
    {
        if (isHost)
            hostMoney.Value -= cost;
        else
            guestMoney.Value -= cost;
    }

    [ServerRpc(RequireOwnership = false)]
    public void SendJokerServerRpc(NetworkJoker joker, bool isHost)
    {
        if (isHost)
            hostJokers.Add(joker);
        else
            guestJokers.Add(joker);
    }

    [ServerRpc(RequireOwnership = false)]
    public void GuestLeftShopServerRpc()
    {
        guestInShop.Value = false;
    }
}
