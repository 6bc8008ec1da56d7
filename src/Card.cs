/*
 * Stores a playing card's rank and suit on a GameObject, scores it, and shows it by loading a
 * matching prefab from Resources as a child named cardGraphic. setCard sets the values and
 * rebuilds the graphic, so the getters return defaults until it has run; chosen is a separate
 * selection flag flipped by choose.
 */
using Unity.Netcode;
using UnityEngine;

public class Card : MonoBehaviour
{
    public enum Value {
        Two = 2, Three = 3, Four = 4, Five = 5, Six = 6, Seven = 7, Eight = 8, Nine = 9, Ten = 10,
        Jack = 11, Queen = 12, King = 13, Ace = 14
    }

    public enum Color {
        Spades, Clubs, Hearts, Diamonds
    }
    
    private Value cardValue;
    private Color cardColor;

    public bool chosen;

    public Color getCardColor() {
        return cardColor;
    }
    
    public Value getCardValue() {
        return cardValue;
    }

    /// <summary>
    /// Number ranks score their face value, Jack, Queen and King score 10 and Ace scores 11, so
    /// Seven gives 7 and Queen gives 10.
    /// </summary>
    public int getCardNumericValue() {
        if ((int)cardValue <= 10) {
            return (int)cardValue;
        }

        if (cardValue is (Value.Jack or Value.Queen or Value.King)) {
            return 10;
        }

        return 11;
    }

    public void setCard(Value value, Color color) {
        cardValue = value;
        cardColor = color;

        string cardType;

        // Removing the old cardGraphic child first keeps a single graphic when the same card
        // object is set again.
        Transform graphicTrans = transform.Find("cardGraphic");

        if (graphicTrans != null) {
            Destroy(graphicTrans.gameObject);
        }

        // Prefab names use digits for Two to Ten and the lowercase rank name for the rest, e.g.
        // "7OfHearts" or "queenOfSpades".
        if ((int)value <= 10) {
            cardType = ((int)value).ToString()+"Of"+color;
        }
        else {
            cardType = value.ToString().ToLower()+"Of"+color;
        }
        
        GameObject cardRenderRef = Instantiate(Resources.Load<GameObject>(cardType), transform);

        // Only direct children of the prefab are visited, and each needs a MeshRenderer for this
        // line to succeed.
        foreach (Transform trans in cardRenderRef.transform) {
            trans.GetComponent<MeshRenderer>().shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
        }
        
        cardRenderRef.GetComponent<Transform>().localScale = new Vector3(0.7f,0.7f,0.7f);
        cardRenderRef.name = "cardGraphic";
    }

    public void choose() {
        chosen = !chosen;
    }

    public bool isChosen() {
        return chosen;
    }
}
