/*
 * Turns rings to the filled material one by one, one every timeToFill seconds, in list order. A
 * press resets every ring's material and raises OnWrongFill unless all rings were lit. It then
 * zeroes the count and timer, so filling restarts from the first ring.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class FillTowerController : MonoBehaviour
{
    public List<MeshRenderer> rings;
    public Material notFilledColor;
    public Material FilledColor;
    [SerializeField] private float timeToFill = 0.5f;

    private int ringsFilled;
    private float timer;
    private bool running = true;

    public UnityEvent OnWrongFill;

    void Awake()
    {
        ResetRings();

        ringsFilled = 0;
        timer = 0;
    }

    void Update()
    {
        if (running)
            timer += Time.deltaTime;
        // After the last ring the timer keeps growing but nothing else changes.
        if (ringsFilled < rings.Count && timer > timeToFill)
            SetRing();
    }

    void SetRing()
    {
        rings[ringsFilled].material = FilledColor;
        ringsFilled++;
        timer = 0;
    }

    public void OnPress()
   {
       ResetRings();
       CheckWrong();
   }

   public void ResetRings()
   {
       foreach (MeshRenderer ring in rings)
       {
           ring.material = notFilledColor;
       }
   }

    public void CheckWrong()
    {
        if(ringsFilled != rings.Count)
             OnWrongFill.Invoke();
       ringsFilled = 0;
       timer = 0;
    }
}
