/*
 * Checks the Game scene's shop for host and guest: which jokers it offers, what buying costs and
 * places, and the delay before closing. The constructor restarts the program, loads Game and keeps
 * the Shop and GameManager. Money, owned jokers and in-shop flags are set directly on the
 * manager's networked values.
 */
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
        // With the host owning ids 1 to 9, the offer must be 10, 11 and 12. Order() is used
        // because the scene's object order is not fixed.
        NetworkManager.Singleton.StartHost();
        for (int id = 1; id <= 9; id++)
        {
            game.hostJokers.Add(new NetworkJoker(id, "", "", "", 0));
        }
        shop.AwakeShop();
        int[] offered = Engine.Objects.Select(go => go.GetComponent<Joker>()).Where(j => j != null).Select(j => j.id).ToArray();
        Assert.Equal(new[] { 10, 11, 12 }, offered.Order());

        // This purchase is refused: the host's money stays 100 and the label keeps "kup".
        Program.Run("click rightBuyButton");
        Assert.Equal(100, game.hostMoney.Value);
        Assert.Equal("kup", TextOf("rightBuyText"));

        game.hostInShop.Value = true;
        // Close is accepted only after the shop has been open for a while, hence the 0.6 s wait.
        Program.Run("wait 0.6");
        Program.Run("click CloseButton");
        Assert.False(game.hostInShop.Value);
    }

    [Fact]
    public void GuestBuysWhatItCanPayAndLeavesTheShopOnlyAfterHalfASecond()
    {
        game.guestInShop.Value = true;
        shop.AwakeShop();
        // Money equals the left plus middle price exactly, so the right purchase cannot be paid
        // and the balance ends at 0.
        game.guestMoney.Value = int.Parse(TextOf("leftPrice")) + int.Parse(TextOf("middlePrice"));
        // Closing right after opening is ignored, so the shop stays awake.
        Program.Run("click CloseButton");
        Assert.True(shop.isAwaken());

        Program.Run("click leftBuyButton");
        Program.Run("click middleBuyButton");
        Program.Run("click rightBuyButton");
        Assert.Equal(0, game.guestMoney.Value);
        Assert.Equal(game.PlayerJokers.Select(j => j.GetComponent<Joker>().id), game.guestJokers.Select(j => j.id));
        Assert.Equal(("kupione", false), (TextOf("leftBuyText"), Program.Find("leftBuyButton").GetComponent<Button>().interactable));
        Assert.Equal("kup", TextOf("rightBuyText"));
        // A joker bought moments ago is still parented to the Canvas.
        Assert.Equal("Canvas", game.PlayerJokers[1].transform.parent.gameObject.name);

        // Both bought within the half second before they settle, each still takes its own place.
        Program.Run("wait 1");
        // After a second both jokers are in state 2 and settled 107.5 apart on x, from −860 to
        // −752.5, at y 270.
        Assert.Equal(new[] { (2, -860f, 270f), (3, -752.5f, 270f) }, game.PlayerJokers.Select(j =>
            (j.GetComponent<Joker>().state, MathF.Round(j.transform.localPosition.x, 1), MathF.Round(j.transform.localPosition.y))));
        Program.Run("click CloseButton");
        Assert.False(shop.isAwaken());
        Assert.False(game.guestInShop.Value);
    }
}
