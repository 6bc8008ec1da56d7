/*
 * Exercises the card, joker, network-form and mover components of the Game scene. The constructor
 * restarts the program and loads the Game scene, so each fact finds fresh objects by name. Two
 * helpers pick one child label or transform by tag. The facts check four things: that setting a
 * card replaces its model, that a joker fills its labels and image, that its network form
 * round-trips, and that the mover's moves and turns finish over frames.
 */
using System;
using System.Linq;
using TMPro;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class CardTests
{
    /// <summary>
    /// xunit builds a new instance for every fact, so this restart and scene load happen before
    /// each test.
    /// </summary>
    public CardTests()
    {
        Program.Start();
        Program.Run("scene Game");
    }

    /// <summary>
    /// Single throws when no child or more than one child carries the tag, so a missing or
    /// duplicated label fails the test here.
    /// </summary>
    private static string TextOf(Joker joker, string tag) =>
        joker.GetComponentsInChildren<TextMeshProUGUI>().Single(t => t.CompareTag(tag)).text;

    /// <summary>
    /// Only the x scale is read; the overlays are expected at scale 1 when shown and 0 when hidden.
    /// </summary>
    private static float ScaleOf(Joker joker, string tag) =>
        joker.GetComponentsInChildren<Transform>().Single(t => t.CompareTag(tag)).localScale.x;

    [Fact]
    public void SetCardKeepsOneScaledModelOfEveryCardAndScoresIt()
    {
        Card card = Program.Find("Card").GetComponent<Card>();
        // Every value and color pair is set on the same card, so any model left over from an
        // earlier call would show up as an extra child below.
        foreach (Card.Value value in Enum.GetValues<Card.Value>())
        {
            foreach (Card.Color color in Enum.GetValues<Card.Color>())
            {
                card.setCard(value, color);
            }
        }
        // Enumerating a Transform yields direct children only, and Assert.Single fails on zero or
        // several.
        Transform graphic = Assert.Single(card.transform.Cast<Transform>());
        Assert.Equal("cardGraphic", graphic.gameObject.name);
        Assert.Equal(0.7f, graphic.localScale.y);
        // The loop ends on the last Card.Value, so this 11 is the score of that value; the next
        // lines trace Seven to 7 and Queen to 10.
        Assert.Equal(11, card.getCardNumericValue());

        card.setCard(Card.Value.Seven, Card.Color.Hearts);
        Assert.Equal(7, card.getCardNumericValue());
        card.setCard(Card.Value.Queen, Card.Color.Spades);
        Assert.Equal(10, card.getCardNumericValue());

        // choose toggles, so two calls return the card to not chosen.
        card.choose();
        Assert.True(card.isChosen());
        card.choose();
        Assert.False(card.isChosen());
    }

    [Fact]
    public void JokerFillsItsTextsAndImageAndShowsTheOverlayOfItsState()
    {
        // The joker looked up next is the clone that AwakeShop instantiates.
        Program.Find("Shop").GetComponent<Shop>().AwakeShop();
        Joker joker = Program.Find("Joker(Clone)").GetComponent<Joker>();

        joker.setJoker(new JokerTemplate(5, "miecz obusieczny", "dodatkowe odrzucenie", "sword", 35, 14));
        Assert.Equal("miecz obusieczny", TextOf(joker, "tytul"));
        Assert.Equal("dodatkowe odrzucenie", TextOf(joker, "opis"));
        // The lifetime label reads 3 rounds although the template is built with 35 and 14.
        Assert.Equal("pozostały czas życia: 3 Rundy", TextOf(joker, "zycie"));
        Assert.Equal("sword", joker.GetComponent<RawImage>().texture.name);

        // Setting from the network form replaces the title and image. The form built back from the
        // joker carries lifetime 3, which was not among the five constructor arguments.
        joker.setJokerFromNetwork(new NetworkJoker(12, "skoczek", "strity z przerwami", "knight", 45));
        Assert.Equal("skoczek", TextOf(joker, "tytul"));
        Assert.Equal("knight", joker.GetComponent<RawImage>().texture.name);
        NetworkJoker back = joker.CreateNetworkJoker();
        Assert.Equal((12, "skoczek", "strity z przerwami", "knight", 45, 3),
            (back.id, back.name.ToString(), back.description.ToString(), back.imageName.ToString(), back.cost, back.lifetime));

        // With the state left by setJoker only the top overlay shows; with state 3 only the middle
        // one shows, and leaving the pointer hides it again.
        joker.OnPointerEnter();
        Assert.Equal(new[] { 1f, 0f, 0f, 0f }, new[] { "top", "left", "middle", "right" }.Select(tag => ScaleOf(joker, tag)));
        joker.OnPointerExit();
        joker.state = 3;
        joker.OnPointerEnter();
        Assert.Equal(new[] { 0f, 0f, 1f, 0f }, new[] { "top", "left", "middle", "right" }.Select(tag => ScaleOf(joker, tag)));
        joker.OnPointerExit();
        Assert.Equal(0f, ScaleOf(joker, "middle"));
    }

    [Fact]
    public void NetworkFormsAreReadBackAsWrittenExceptTheLifetime()
    {
        // One buffer is written and then switched to reading, so reads must come in the write
        // order, joker before card, or the fields would be parsed from the wrong bytes.
        ByteBuffer buffer = new();
        NetworkJoker joker = new(7, "ruletka", "+2 obrażen, 16,5% szans", "roulette", 35);
        NetworkCard card = new() { color = Card.Color.Clubs, value = Card.Value.King };
        joker.NetworkSerialize(new BufferSerializer<ByteBuffer>(buffer));
        card.NetworkSerialize(new BufferSerializer<ByteBuffer>(buffer));

        buffer.IsReader = true;
        NetworkJoker jokerBack = default;
        NetworkCard cardBack = default;
        jokerBack.NetworkSerialize(new BufferSerializer<ByteBuffer>(buffer));
        cardBack.NetworkSerialize(new BufferSerializer<ByteBuffer>(buffer));

        // Lifetime reads back as 0, so it is not part of the serialized data.
        Assert.Equal((7, "ruletka", "+2 obrażen, 16,5% szans", "roulette", 35, 0),
            (jokerBack.id, jokerBack.name.ToString(), jokerBack.description.ToString(), jokerBack.imageName.ToString(), jokerBack.cost, jokerBack.lifetime));
        Assert.Equal(card, cardBack);
        // Cards differing only in value compare unequal: King against Queen.
        Assert.NotEqual(card, new NetworkCard { color = Card.Color.Clubs, value = Card.Value.Queen });
        // Two jokers sharing id 7 compare equal although every other argument differs.
        Assert.Equal(joker, new NetworkJoker(7, "inny", "", "", 0));
    }

    [Fact]
    public void MoverMovesAndTurnsInStepsOverFrames()
    {
        Mover mover = Program.Find("Card").GetComponent<Mover>();
        // The card moves 30 units on x over 0.5 s. At 0.2 s it must lie strictly between, and at
        // 0.7 s it must sit at 30 to three decimals.
        mover.moveObject(30, 0, 0, 0.5f);
        Program.Run("wait 0.2");
        Assert.InRange(mover.transform.position.x, 1f, 29f);
        Program.Run("wait 0.5");
        Assert.Equal(30f, mover.transform.position.x, 3);

        // A move and a flip started together both finish within the same 0.7 s wait.
        mover.moveObjectToCordinates(0, 60, 0, 0.5f);
        mover.flipObjectToValue(0, 90, 0, 0.5f);
        Program.Run("wait 0.7");
        Assert.Equal((0f, 60f), (MathF.Round(mover.transform.position.x, 3), MathF.Round(mover.transform.position.y, 3)));
        // A 90° turn about y gives a quaternion y of sin 45° = √0.5 ≈ 0.7071.
        Assert.Equal(MathF.Sqrt(0.5f), mover.transform.rotation.y, 3);
        mover.flipObjectToValue(0, 180, 0, 0.5f);
        Program.Run("wait 0.7");
        // At 180° the quaternion y is ±1, so only its magnitude is checked.
        Assert.Equal(1f, MathF.Abs(mover.transform.rotation.y), 3);

        // Turning by −180° from 180° ends at 0°, where the quaternion y is 0.
        mover.flipObject(0, -180, 0, 0.5f);
        Program.Run("wait 0.7");
        Assert.Equal(0f, mover.transform.rotation.y, 3);
    }
}
