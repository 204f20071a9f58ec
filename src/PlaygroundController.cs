/*
 * Runs a timed attack effect. On start it collects the particle components and the first 2D
 * collider among its children, then starts a coroutine. The coroutine pulses the collider off for
 * one frame every hitInterval seconds until length is used up. It then stops all emission and
 * destroys the object after destroyDelay.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PlaygroundController : MonoBehaviour
{

    public string magicName;

    public float   length,            // Duration of an attack (in seconds)
                   hitInterval,       // The collider is enable and disable every X seconds
                   destroyDelay;      // When atack is over, the gameObject is really destroyed after a Y second delay

    public bool    alwaysOnGround;
    public LayerMask groundLayers;    

    ParticlePlayground.PlaygroundParticlesC[] playgrounds;
    
    Collider2D myCollider;


    void Start()
    {
        playgrounds = GetComponentsInChildren<ParticlePlayground.PlaygroundParticlesC>();
        myCollider  = GetComponentInChildren<Collider2D>(); 
        
        StartCoroutine( Do() );       
    }

    IEnumerator Do()
    {
        float timer = length;

        while(timer > 0)
        {
            if(alwaysOnGround)
            {
                // The ray starts 0.1 units above the object and reaches 2 units down, so the
                // object snaps only to ground found within that span, once before each wait.
                RaycastHit2D hit = Physics2D.Raycast(new Vector2(transform.position.x, transform.position.y +0.1f), -Vector2.up, 2f, groundLayers.value);
                if(hit.collider != null)
                    transform.position = hit.point;
            }          

            yield return new WaitForSeconds (hitInterval);

            // Disabling the collider for one frame and re-enabling it makes targets already inside
            // register a fresh trigger contact, so each interval can hit again.
            myCollider.enabled = false;
            yield return null;
            myCollider.enabled = true;
            // For example, length 1 with hitInterval 0.3 runs four passes (timer 1, 0.7, 0.4 and
            // 0.1 are all above zero), about 1.2 seconds in total.
            timer -= hitInterval;
        }

        myCollider.enabled = false;
        for(int i = 0; i < playgrounds.Length; i++)
            playgrounds[i].emit = false;
        
        yield return new WaitForSeconds (destroyDelay);

        Destroy(this.gameObject);
    }
}
