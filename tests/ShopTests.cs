using System;
using System.Linq;
using TMPro;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class ShopTests
{
    private readonly Shop shop;
    private readonly GameManager game;

    public ShopTests()
    {
        Program.Start();
        Program.Run("scene Game");
        shop = Program.Find("Shop").GetComponent<Shop>();
        game = Program.Find("GameManager").GetComponent<GameManager>();
    }

    private static string TextOf(string name) => Program.Find(name).GetComponent<TextMeshProUGUI>().text;

    [Fact]
    public void OffersTheJokersTheHostDoesNotOwnAndRefusesAFourth()
    {
        NetworkManager.Singleton.StartHost();
        for (int id = 1; id <= 9; id++)
        {
            game.hostJokers.Add(new NetworkJoker(id, "", "", "", 0));
        }
        shop.AwakeShop();
        int[] offered = Engine.Objects.Select(go => go.GetComponent<Joker>()).Where(j => j != null).Select(j => j.id).ToArray();
        Assert.Equal(new[] { 10, 11, 12 }, offered.Order());

        Program.Run("click rightBuyButton");
        Assert.Equal(100, game.hostMoney.Value);
        Assert.Equal("kup", TextOf("rightBuyText"));

        game.hostInShop.Value = true;
        Program.Run("wait 0.6");
        Program.Run("click CloseButton");
        Assert.False(game.hostInShop.Value);
    }

    [Fact]
    public void GuestBuysWhatItCanPayAndLeavesTheShopOnlyAfterHalfASecond()
    {
        game.guestInShop.Value = true;
        shop.AwakeShop();
        game.guestMoney.Value = int.Parse(TextOf("leftPrice"));
        Program.Run("click CloseButton");
        Assert.True(shop.isAwaken());

        Program.Run("click leftBuyButton");
        Program.Run("click middleBuyButton");
        Assert.Equal(0, game.guestMoney.Value);
        GameObject bought = Assert.Single(game.PlayerJokers);
        Assert.Equal(bought.GetComponent<Joker>().id, Assert.Single(game.guestJokers).id);
        Assert.Equal(("kupione", false), (TextOf("leftBuyText"), Program.Find("leftBuyButton").GetComponent<Button>().interactable));
        Assert.Equal("kup", TextOf("middleBuyText"));
        Assert.Equal("Canvas", bought.transform.parent.gameObject.name);

        Program.Run("wait 1");
        Assert.Equal((2, -860f, 270f), (bought.GetComponent<Joker>().state, MathF.Round(bought.transform.localPosition.x), MathF.Round(bought.transform.localPosition.y)));
        Program.Run("click CloseButton");
        Assert.False(shop.isAwaken());
        Assert.False(game.guestInShop.Value);
    }
}
