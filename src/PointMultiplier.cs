/*
 * Tracks how many points an egg is worth, doubling them while an object tagged "Meerkat" keeps
 * colliding, and shows the current multiplier by activating one entry of scoreMultipliers at a
 * time. At the start the collision may instead turn on blackEgg, which sets the points to 0 and
 * blocks all later changes.
 */
using UnityEngine;

public class PointMultiplier : MonoBehaviour
{
    public GameObject blackEgg;
    public GameObject[] scoreMultipliers;
    
    private const float COLLISION_TIME = 0.1f;
    
    private int multiplierIndex = 0;
    private int eggPoint = 1;
    private float collisionTime = COLLISION_TIME;
    private int MAX_MULTIPLIERS = 7;

    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    void OnCollisionEnter2D(Collision2D collision) 
    {
        if(collision.gameObject.tag == "Meerkat") 
        {
            if(blackEgg.activeSelf) {
                return;
            }

            // Stops at the last slot so the index + 1 below stays inside the array. With 7 slots
            // the index ends at 6 and the points at 64.
            if(multiplierIndex == (MAX_MULTIPLIERS - 1)) {
                return;
            }

            if(multiplierIndex == 0 && !scoreMultipliers[multiplierIndex].activeSelf) {
                // The int overload excludes 20, so each roll has a 1 in 20 chance.
                int rand = Random.Range(0, 20);

                if(rand == 3) {
                    // black egg !!!
                    Debug.Log("Black Egg !!!");
                    blackEgg.SetActive(true);
                    this.eggPoint = 0;
                } else {
                    scoreMultipliers[multiplierIndex].SetActive(true);
                }
            }

            // Each collision only spends its frame time until the 0.1 s budget runs out. At 0.02 s
            // frames, about the fifth hit advances.
            if(this.collisionTime > Time.deltaTime) {
                this.collisionTime -= Time.deltaTime;
                return;                
            }

            this.collisionTime = COLLISION_TIME;

            scoreMultipliers[multiplierIndex].SetActive(false);
            this.multiplierIndex++;
            scoreMultipliers[multiplierIndex].SetActive(true);
            this.eggPoint *= 2;
        }
    }

    public int GetCurrentPoint() 
    {
        return this.eggPoint;
    }
}
