/*
 * Defines a joker card as a Unity UI component plus two plain data carriers that feed it. A
 * `JokerTemplate` or a received `NetworkJoker` is copied into a `Joker` by `setJoker` or
 * `setJokerFromNetwork`, which also load its picture and fill its tagged text children.
 * `CreateNetworkJoker` turns a card back into a `NetworkJoker` for sending through Netcode. The
 * `state` field, set to 1 by either setter, decides which overlay child `OnPointerEnter` reveals,
 * and `OnPointerExit` hides all four again.
 */
using TMPro;
using Unity.Collections;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.UI;

public class Joker: MonoBehaviour
{
    
    // Properties
    public int id { get; private set; }
    public string name { get; private set; }
    public string description { get; private set;}
    public string imageName {get; private set;}
    public int cost {get; private set;}
    public int state {get; set;} // 0 - nieodkryty, 1 - najechano na niego, 2 - kupiono, 3 - na nim operuje joker, 4 - użyto go

    // set joker from the template
    public void setJoker(JokerTemplate template)
    {
        this.id = template.id;
        this.name = template.name;
        this.description = template.description;
        this.imageName = template.imageName;
        this.cost = template.cost;
        this.state = 1;

        // The texture is looked up by Resources path, so an imageName of "x" loads the asset at
        // "jokers/x". If no such asset exists, `Resources.Load` returns null and the image shows
        // no texture.
        GetComponent<RawImage>().texture = Resources.Load<Texture>("jokers/" + template.imageName);

        // Passing true includes inactive children, so text fields that are currently hidden are
        // still filled.
        TextMeshProUGUI[] texts = this.GetComponentsInChildren<TextMeshProUGUI>(true);
        
        foreach (TextMeshProUGUI text in texts)
        {
            if (text.CompareTag("tytul"))
            {
                text.text = template.name;
            }
            else if(text.CompareTag("opis"))
            {
                text.text = template.description;
            }
            else if(text.CompareTag("zycie"))
            {
                // The lifetime text is fixed rather than taken from the template, and it matches
                // the starting lifetime of 3 that `NetworkJoker` sets.
                text.text = "pozostały czas życia: 3 Rundy";
            }
        }

    }

    public void setJokerFromNetwork(NetworkJoker template)
    {
        
        this.id = template.id;
        // The fixed-size network strings are turned back into managed strings, so the properties
        // stay the same whichever setter was used.
        this.name = template.name.ToString();
        this.description = template.description.ToString();
        this.imageName = template.imageName.ToString();
        this.cost = template.cost;
        this.state = 1;

        GetComponent<RawImage>().texture = Resources.Load<Texture>("jokers/" + template.imageName);

        TextMeshProUGUI[] texts = this.GetComponentsInChildren<TextMeshProUGUI>(true);
        
        foreach (TextMeshProUGUI text in texts)
        {
            if (text.CompareTag("tytul"))
            {
                text.text = template.name.ToString();
            }
            else if(text.CompareTag("opis"))
            {
                text.text = template.description.ToString();
            }
            else if(text.CompareTag("zycie"))
            {
                text.text = "pozostały czas życia: 3 Rundy";
            }
        }
    }

    // Create NetworkJoker from Joker
    public NetworkJoker CreateNetworkJoker()
    {
        // Only these five values travel. The new struct restarts its lifetime at 3, and the card's
        // `state` is not carried over.
        return new NetworkJoker(id, name, description, imageName, cost);
    }

    // Auxiliary methods
    public void OnPointerEnter()
    {
        // Without the includeInactive flag only active objects are visited, and this object's own
        // transform is in the list too. Overlays hidden by a zero scale are still active, so they
        // are found.
        Transform[] list = this.GetComponentsInChildren<Transform>();

        foreach (Transform child in list)
        {
            // The state picks exactly one overlay: 1 shows "top", 2 "left", 3 "middle" and 4
            // "right". State 0, the default before a setter runs, and any other value reveal
            // nothing.
            if(state == 1 && child.CompareTag("top"))
            {
                child.localScale = new Vector3(1f, 1f, 1f);
            }
            else if(state == 2 && child.CompareTag("left"))
            {
                child.localScale = new Vector3(1f, 1f, 1f);
            }
            else if(state == 3 && child.CompareTag("middle"))
            {
                child.localScale = new Vector3(1f, 1f, 1f);
            } else if (state == 4 && child.CompareTag("right"))
            {
                child.localScale = new Vector3(1f, 1f, 1f);
            }
        }
    }

    public void OnPointerExit()
    {
        Transform[] list = this.GetComponentsInChildren<Transform>();

        foreach (Transform child in list)
        {
            // All four overlays are hidden whatever the state, so one revealed under an earlier
            // state does not stay visible.
            if(child.CompareTag("top") || child.CompareTag("left") || child.CompareTag("middle") || child.CompareTag("right"))
            {
                child.localScale = new Vector3(0f, 0f, 0f);
            }
        }
    }
}

// template to easly create jokers
public struct JokerTemplate
{
    public int id { get; private set; }
    public string name { get; private set;}
    public string description { get; private set;}
    public string imageName {get; private set;}
    public int cost {get; private set;}
    /// <summary>
    /// Rarity stays in the template; neither `setJoker` nor `NetworkJoker` reads it.
    /// </summary>
    public int rarity {get; private set;}

    public JokerTemplate(int id, string name, string description, string imageName, int cost, int rarity)
    {
        this.id = id;
        this.name = name;
        this.description = description;
        this.imageName = imageName;
        this.cost = cost;
        this.rarity = rarity;
    }
}

// Network version of Joker
public struct NetworkJoker: INetworkSerializable, System.IEquatable<NetworkJoker>
{
    public int id;
    public FixedString128Bytes name;
    public FixedString512Bytes description;
    public FixedString128Bytes imageName;
    public int cost;
    public int lifetime;
    public NetworkJoker(int id, string name, string description, string imageName, int cost)
    {
        this.id = id;
        this.name = name;
        this.description = description;
        this.imageName = imageName;
        this.cost = cost;
        this.lifetime = 3;
    }

    public void ReduceLifetime()
    {
        // There is no lower bound, so calling this more than three times on a fresh value takes
        // lifetime below zero.
        lifetime--;
    }

    //NetworkSeralize method
    public void NetworkSerialize<T>(BufferSerializer<T> serializer) where T : IReaderWriter
    {
        // `BufferSerializer` runs this same method for writing and for reading, so the field order
        // (id, name, description, imageName, cost) must stay identical on both sides.
        serializer.SerializeValue(ref id);
        serializer.SerializeValue(ref name);
        serializer.SerializeValue(ref description);
        serializer.SerializeValue(ref imageName);
        serializer.SerializeValue(ref cost);
    }

    // Equal method
    public bool Equals(NetworkJoker other)
    {
        // Equality looks at id alone. For example, two values with id 5 but different costs
        // compare equal, so list lookups and removals match by id.
        return this.id == other.id;
    }

    // Equal override
    public override bool Equals(object obj)
    {
        if(obj is NetworkJoker other)
        {
            return Equals(other);
        }
        return false;
    }
    // GetHashCode override
    public override int GetHashCode()
    {
        return System.HashCode.Combine(id, name, description, imageName, cost);
    }
}
