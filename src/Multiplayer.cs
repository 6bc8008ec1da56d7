/*
 * Multiplayer panel that slides the shared background right to return to the main menu, or loads
 * scene index 1 for room creation. It checks `Menu.isMoving` so the two slide animations never
 * overlap.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class Multiplayer : MonoBehaviour
{
    private bool toMenu;
    private float cooldown;
    private RectTransform Background;
    private Menu menu;
    
    public void Start()
    {
        this.Background=GameObject.FindGameObjectWithTag("Background").GetComponent<RectTransform>();
        this.menu=GameObject.FindGameObjectWithTag("Menu").GetComponent<Menu>();
    }

    public void Update()
    {
        if(this.toMenu == true)
        {
            if(this.cooldown <= 0)
            {
                this.Background.offsetMin = new Vector2(this.Background.offsetMin.x + 60f, this.Background.offsetMin.y);
                this.Background.offsetMax = new Vector2(this.Background.offsetMax.x + 60f, this.Background.offsetMax.y);
                this.cooldown = 0.001f;
                // Moves 60 units per step, mirroring `Menu`, and stops once offsetMin.x reaches
                // 960 or more.
                if(this.Background.offsetMin.x >= 960f)
                {
                    this.toMenu = false;
                }
            } else {
                this.cooldown -= Time.deltaTime;
            
            
            }
        }
    }

    public void Return()
    {
        if(!this.menu.isMoving())
        {
            this.toMenu = true;
        }
    }

    public void RoomCreator()
    {
        // Loads by build index, so the scene order in the build settings decides which scene
        // opens.
        SceneManager.LoadScene(1);
    }

    public bool isMoving()
    {
        return this.toMenu;
    }
}
