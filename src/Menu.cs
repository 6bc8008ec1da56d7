/*
 * Main-menu panel that slides the shared background left to reveal the multiplayer panel. It
 * checks `Multiplayer.isMoving` before starting, so the two panels never slide the background at
 * the same time.
 */
using UnityEngine;

public class Menu : MonoBehaviour
{
    private bool toMultiplayer;
    private float cooldown;
    private RectTransform Background;
    private Multiplayer multiplayer;
    

    public void Start()
    {
        this.Background=GameObject.FindGameObjectWithTag("Background").GetComponent<RectTransform>();
        this.multiplayer=GameObject.FindGameObjectWithTag("Multiplayer").GetComponent<Multiplayer>();
    }

    public void Update()
    {
        if(this.toMultiplayer == true)
        {
            if(this.cooldown <= 0)
            {
                // Each step moves both offsets 60 units left, so the panel's size is kept.
                // Starting from 0, the loop stops after 16 steps, at -960.
                this.Background.offsetMin = new Vector2(this.Background.offsetMin.x - 60f, this.Background.offsetMin.y);
                this.Background.offsetMax = new Vector2(this.Background.offsetMax.x - 60f, this.Background.offsetMax.y);
                // A cooldown this small runs out within one frame, so in practice the background
                // steps once every other frame.
                this.cooldown = 0.001f;
                if(this.Background.offsetMin.x <= -960f)
                {
                    this.toMultiplayer = false;
                }
            } else {
                this.cooldown -= Time.deltaTime;
            }
        }
    }

    public void Multiplayer()
    {
        // A click while the multiplayer panel is sliding back is ignored.
        if(!this.multiplayer.isMoving())
        {
            this.toMultiplayer = true;
        }
    }

    public void QuitGame()
    {
        Application.Quit();
    }

    public bool isMoving()
    {
        return this.toMultiplayer;
    }
}
