/*
 * Runs the joker shop for either networked player. AwakeShop slides the panel in, removes unbought
 * cards from the last visit and fills three slots with distinct, weighted-random jokers the player
 * does not already hold. Each buy handler checks the local player's money and joker count.
 * buyJocker then charges through a GameManager server RPC, hands the card to the player's row and
 * animates it there. closeShop slides the panel out and notifies GameManager, but only after a
 * short delay following AwakeShop.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Collections.Generic;
using Unity.Netcode;

public class Shop : MonoBehaviour
{
    [SerializeField] private GameManager gameManager;
    [SerializeField] private GameObject jokerPrefab;
    [SerializeField] private Button leftBuyButton;
    [SerializeField] private Button middleBuyButton;
    [SerializeField] private Button rightBuyButton;
    [SerializeField] private TextMeshProUGUI leftPrice;
    [SerializeField] private TextMeshProUGUI middlePrice;
    [SerializeField] private TextMeshProUGUI rightPrice;

    /// <summary>
    /// True from AwakeShop until closeShop succeeds; read by isAwaken and required by closeShop.
    /// </summary>
    private bool isShopAwaken;

    /// <summary>
    /// Each template's id is its list index plus one, which AwakeShop relies on when asking
    /// GameManager about ownership.
    /// </summary>
    private readonly List<JokerTemplate> allJokers = new()
    {
        new JokerTemplate(1,"Serce","każda karta kier należąca do układu daje +2 żetony oraz każda karta nie licząc pierwszej zadaje +1 obrażeń","heart",25,16),
        new JokerTemplate(2,"Rubin","każda karta karo należąca do układu daje +2 żetony oraz każda karta nie licząc pierwszej zadaje +1 obrażeń","ruby",25,16),
        new JokerTemplate(3,"Koniczyna","każda karta trefl należąca do układu daje +2 żetony oraz każda karta nie licząc pierwszej zadaje +1 obrażeń","clover",25,16),
        new JokerTemplate(4,"liść","każda karta pik należąca do układu daje +2 żetony oraz każda karta nie licząc pierwszej zadaje +1 obrażeń","leaf",25,16),
        new JokerTemplate(5,"miecz obusieczny","dostajesz dodatkowe odrzucenie ale odrzucasz max 3 karty","sword",35,14),
        new JokerTemplate(6,"tarcza","jeżeli przeciwnik w jednym ataku zada 25% pozostałego życia przywraca 2hp, jeśli zada 50% przwraca 4hp, a jeśli zada 100% leczy całe obrażenia i niszczy jokera","shield",40,10),
        new JokerTemplate(7,"ruletka","+2 obrażen, 16,5% szans na otrzymanie 5 obrażeń","roulette",35,14),
        new JokerTemplate(8,"pryzmat","jeśli ręka tworząca układ zawiera wszystkie kolory zadaje +3 obrażen i daje + 10 żetonów","prism",40,8),
        new JokerTemplate(9,"cylinder","zwiększa liczbę dobieranych kart do 8","cylinder",35,14),
        new JokerTemplate(10,"zamek","figury karciane należące do układu zadają +1 obrażeń, a każda karta należąca do układu która nią nie jest daje + 2 żetony","castle",35,14),
        new JokerTemplate(11,"gilotyna","pozwala na strity i kolory z 4 kart","guillotine",45,8),
        new JokerTemplate(12,"skoczek","pozwa na strity z przerwami","knight",45,8)
    };
    /// <summary>
    /// Running totals of rarity, built in Start and searched by randomJoker.
    /// </summary>
    private List<int> jokerChances = new();
    private List<GameObject> jokersInShop = new();
    /// <summary>
    /// Slot order is left, middle, right; a true entry means that card left the shop, so the next
    /// AwakeShop destroys only the other cards.
    /// </summary>
    private List<bool> jokerBought = new() { false, false, false };
    /// <summary>
    /// Held false for 0.5 s after AwakeShop, just past the 0.4 s slide-in, so the shop cannot be
    /// closed mid-animation.
    /// </summary>
    private bool canCloseShop = true;

    public void Start()
    {
        // Each entry adds its rarity to the previous total: rarities 16, 16, 14 give 16, 32, 46,
        // so the last entry is the sum of all weights.
        for (int i = 0; i < allJokers.Count; i++)
        {
            if (jokerChances.Count > 0)
                jokerChances.Add(jokerChances[i - 1] + allJokers[i].rarity);
            else
                jokerChances.Add(allJokers[0].rarity);
        }
    }

    public void AwakeShop()
    {
        canCloseShop = false;
        // Bought cards were reparented and now belong to the player, so only unsold ones are
        // destroyed here.
        for (int i = 0; i < jokersInShop.Count; i++)
            if (!jokerBought[i])
                Destroy(jokersInShop[i]);
        jokersInShop.Clear();
        jokerBought = new() { false, false, false };
        leftBuyButton.interactable = true;
        leftBuyButton.GetComponentInChildren<TextMeshProUGUI>().text = "kup";
        middleBuyButton.interactable = true;
        middleBuyButton.GetComponentInChildren<TextMeshProUGUI>().text = "kup";
        rightBuyButton.interactable = true;
        rightBuyButton.GetComponentInChildren<TextMeshProUGUI>().text = "kup";
        isShopAwaken = true;
        // An offset of -1600 brings the panel on screen; closeShop moves it back by +1600.
        GetComponent<Mover>().moveObject(-1600, 0, 0, 0.4f, 0);
        StartCoroutine(changeCanClose(0.5f));

        int l = randomJoker();
        int m = randomJoker();
        int r = randomJoker();

        // Redraw until the three indices differ and none is already owned; these loops end only
        // while at least three unowned jokers remain.
        while (gameManager.isJokerInJokers(l + 1, NetworkManager.Singleton.IsHost))
            l = randomJoker();
        while (l == m || gameManager.isJokerInJokers(m + 1, NetworkManager.Singleton.IsHost))
            m = randomJoker();
        while (l == r || m == r || gameManager.isJokerInJokers(r + 1, NetworkManager.Singleton.IsHost))
            r = randomJoker();

        jokersInShop.Add(Instantiate(jokerPrefab, new Vector3(-96.7f, -9, 0), Quaternion.identity, transform));
        jokersInShop.Add(Instantiate(jokerPrefab, new Vector3(0, -9, 0), Quaternion.identity, transform));
        jokersInShop.Add(Instantiate(jokerPrefab, new Vector3(96.7f, -9, 0), Quaternion.identity, transform));

        for (int i = 0; i < jokersInShop.Count; i++)
        {
            jokersInShop[i].GetComponent<RectTransform>().sizeDelta = new Vector2(67, 101);
            // This overrides the spawn position with one local to the shop: slot i gets x = -96.7
            // + 96.7 * i, giving -96.7, 0 and 96.7.
            jokersInShop[i].transform.localPosition = new Vector3(-96.7f + 96.7f * i, -9, 0);
        }

        // Prices are stored as label text and parsed back by the buy handlers, so these labels
        // must hold plain integers.
        jokersInShop[0].GetComponent<Joker>().setJoker(allJokers[l]);
        leftPrice.text = allJokers[l].cost.ToString();
        jokersInShop[1].GetComponent<Joker>().setJoker(allJokers[m]);
        middlePrice.text = allJokers[m].cost.ToString();
        jokersInShop[2].GetComponent<Joker>().setJoker(allJokers[r]);
        rightPrice.text = allJokers[r].cost.ToString();
    }

    IEnumerator<WaitForSeconds> changeCanClose(float t)
    {
        yield return new WaitForSeconds(t);
        canCloseShop = true;
    }

    public bool isAwaken() => isShopAwaken;

    public void closeShop()
    {
        // Ignored while closed or during the opening delay, so repeated clicks send at most one
        // leave notice per visit.
        if (isShopAwaken && canCloseShop)
        {
            isShopAwaken = false;
            // The host writes the network variable directly, while a guest asks the server to do
            // it through an RPC.
            if (NetworkManager.Singleton.IsHost)
                gameManager.hostInShop.Value = false;
            else
                gameManager.GuestLeftShopServerRpc();
            GetComponent<Mover>().moveObject(1600, 0, 0, 0.4f, 0);
        }
    }

    private int randomJoker()
    {
        // Draws from [0, total) and returns the first index whose running total exceeds the draw.
        // With totals 16, 32, 46, a draw of 20 picks index 1, so each joker's chance is its rarity
        // divided by the sum. On an empty list the ^1 index throws, so Start must run first.
        int rnd = Random.Range(0, jokerChances[^1]);

        for (int i = 0; i < jokerChances.Count; i++)
            if (jokerChances[i] > rnd)
                return i;
        return 0;
    }

    public void leftBuyButtonClick()
    {
        if (NetworkManager.Singleton.IsHost)
        {
            // Affordability is checked against the price label, and a player may hold at most
            // three jokers; the middle and right handlers repeat this check for their own slot.
            if (gameManager.hostMoney.Value >= int.Parse(leftPrice.text) && gameManager.hostJokers.Count < 3)
            {
                leftBuyButton.interactable = false;
                leftBuyButton.GetComponentInChildren<TextMeshProUGUI>().text = "kupione";
                buyJocker(jokersInShop[0]);
                jokerBought[0] = true;
            }
        }
        else
        {
            if (gameManager.guestMoney.Value >= int.Parse(leftPrice.text) && gameManager.guestJokers.Count < 3)
            {
                leftBuyButton.interactable = false;
                leftBuyButton.GetComponentInChildren<TextMeshProUGUI>().text = "kupione";
                buyJocker(jokersInShop[0]);
                jokerBought[0] = true;
            }
        }
    }

    public void middleBuyButtonClick()
    {
        if (NetworkManager.Singleton.IsHost)
        {
            if (gameManager.hostMoney.Value >= int.Parse(middlePrice.text) && gameManager.hostJokers.Count < 3)
            {
                middleBuyButton.interactable = false;
                middleBuyButton.GetComponentInChildren<TextMeshProUGUI>().text = "kupione";
                buyJocker(jokersInShop[1]);
                jokerBought[1] = true;
            }
        }
        else
        {
            if (gameManager.guestMoney.Value >= int.Parse(middlePrice.text) && gameManager.guestJokers.Count < 3)
            {
                middleBuyButton.interactable = false;
                middleBuyButton.GetComponentInChildren<TextMeshProUGUI>().text = "kupione";
                buyJocker(jokersInShop[1]);
                jokerBought[1] = true;
            }
        }
    }

    public void rightBuyButtonClick()
    {
        if (NetworkManager.Singleton.IsHost)
        {
            if (gameManager.hostMoney.Value >= int.Parse(rightPrice.text) && gameManager.hostJokers.Count < 3)
            {
                rightBuyButton.interactable = false;
                rightBuyButton.GetComponentInChildren<TextMeshProUGUI>().text = "kupione";
                buyJocker(jokersInShop[2]);
                jokerBought[2] = true;
            }
        }
        else
        {
            if (gameManager.guestMoney.Value >= int.Parse(rightPrice.text) && gameManager.guestJokers.Count < 3)
            {
                rightBuyButton.interactable = false;
                rightBuyButton.GetComponentInChildren<TextMeshProUGUI>().text = "kupione";
                buyJocker(jokersInShop[2]);
                jokerBought[2] = true;
            }
        }
    }

    void buyJocker(GameObject joker)
    {
        // The charge uses the Joker component's own cost rather than the label and is applied on
        // the server for either the host or the guest.
        gameManager.SpendMoneyServerRpc(joker.GetComponent<Joker>().cost, NetworkManager.Singleton.IsHost);
        // Reparenting to the shop's parent keeps the card on screen when the shop slides away.
        joker.transform.SetParent(transform.parent);
        joker.GetComponent<Mover>().moveObject(0, 750, 0, 0.3f, 0);
        // It is added before setJoker runs, so its index in PlayerJokers decides the card's slot.
        gameManager.PlayerJokers.Add(joker);
        gameManager.SendJokerServerRpc(joker.GetComponent<Joker>().CreateNetworkJoker(), NetworkManager.Singleton.IsHost);
        StartCoroutine(setJoker(joker));
    }

    private IEnumerator<WaitForSeconds> setJoker(GameObject joker)
    {
        // Waits 0.5 s so the 0.3 s upward move finishes before the card is rescaled and placed.
        yield return new WaitForSeconds(0.5f);
        joker.GetComponent<RectTransform>().localScale = new Vector3(1.5f, 1.5f, 1.5f);
        // Owned jokers sit 107.5 apart starting at x = -860, so index 2 lands at -645; state then
        // records 2 plus that index.
        joker.GetComponent<RectTransform>().localPosition = new Vector3(-860 + 107.5f * gameManager.PlayerJokers.IndexOf(joker), 650, 0);
        joker.GetComponent<Joker>().state = 2 + gameManager.PlayerJokers.IndexOf(joker);
        // Moving the card, then handInfo, to the front of the sibling list draws handInfo first,
        // so the card renders above it.
        joker.transform.SetAsFirstSibling();
        gameManager.handInfo.transform.SetAsFirstSibling();
        joker.GetComponent<Mover>().moveObject(0, -380, 0, 0.3f, 0);
    }
}
