/*
 * A statue world item that, when activated inside an hour window, plays a scripted sequence and
 * spawns the Annukidu entity in its place. Activate succeeds only while the world item is
 * inactive; it then enables the item and starts DoActivate. DoActivate puts the game in the
 * Transition state, hides the HUD and runs the camera, sound, animation, fade and smoke steps on
 * fixed waits. It then hides the sprite, instantiates the entity, zooms the camera out and finally
 * restores free camera, HUD and the Playing state.
 */
using UnityEngine;
using UnityEngine.UI;

public class AnnukiduStatue : MonoBehaviour, ICustomActivation
{
    public WorldItem worldItem;
    public Vector2 activationHour;
    public SpriteRenderer spriteRend;
    public ParticleSystem smoke;
    public ParticleSystem smokeBack;
    public Animator anim;
    public SFX sound;

    public bool Activate(bool markToSave)
    {
        if (!worldItem.active)
        {
            float currentHour = TimeManager.Instance.Hour;
            // The lower bound is inclusive and the upper one exclusive: with activationHour (20,
            // 24), hour 20 activates and hour 24 does not.
            if (currentHour >= activationHour.x && currentHour < activationHour.y)
            {
                StartCoroutine(DoActivate());
                worldItem.Enable(false);
                return true;
            }
        }
        return false;
    }

    public void Deactivate(bool markToSave)
    {
        worldItem.Disable(false);
    }

    System.Collections.IEnumerator DoActivate()
    {
        GameManager.Instance.State = GameState.Transition;
        GameManager.Instance.DisableHud();
        GameManager.Instance.CamTrack.MoveTo(Region.Instance.GetPlanetPosition(worldItem.chunk, worldItem.x, worldItem.y), 10);
        
        yield return new WaitForSeconds(5);

        // sonido
        AudioManager.Instance.SpawnAndPlay(sound, transform, false);
        GameManager.Instance.CamTrack.Earthquake(8, 14, 9, 3, 1);

        yield return new WaitForSeconds(1);

        // abrir la estatua
        anim.Play("Go");

        yield return new WaitForSeconds(5);

        GameManager.Instance.ScreenFadeIn(Color.white);

        yield return new WaitForSeconds(1);

        // spawn humo
        smokeBack.Play();

        yield return new WaitForSeconds(1.5f);

        smoke.Play();
        yield return new WaitForSeconds(0.5f);

        // desaparecer estatua
        Color c = spriteRend.color;
        c.a = 0;
        spriteRend.color = c;

        // aparecer la bestia
        EntityManager.EntityData entityData = EntityManager.EntityDatabase.Instance.Get("Annukidu");
        if (entityData != null)
        {
            // World item cells are half a unit wide, so cell (x, y) sits at the chunk position
            // plus half of each index; for example, cell (4, 6) is offset by (2, 3).
            Vector2 position = new Vector2(worldItem.chunk.transform.position.x + worldItem.x * 0.5f, worldItem.chunk.transform.position.y + worldItem.y * 0.5f);
            EntityManager.Entity newEntity = Instantiate(entityData.prefab, position, Quaternion.identity);
            newEntity.entityData = entityData;
            newEntity.initialSide = worldItem.Side;
            newEntity.id = "Annukidu";
        }


        GameManager.Instance.ScreenFadeOut(Color.white);

        // alejar la camara
        float totalWaitTime = 8;
        // Zooms out in steps of 0.5 every 0.3 seconds until the size reaches at least 10, and
        // takes each step's time off an 8 second budget. Starting at 7, this takes 6 steps and
        // leaves 6.2 seconds, plus 2 more of waiting.
        float camSize = GameManager.Instance.Zoom.CurrentSize;
        while (camSize < 10)
        {
            camSize = camSize + 0.5f;
            GameManager.Instance.Zoom.CurrentSize = camSize;
            totalWaitTime -= 0.3f;
            yield return new WaitForSeconds(0.3f);
        }
        yield return new WaitForSeconds(totalWaitTime + 2);

        GameManager.Instance.CamTrack.FreeCam();
        GameManager.Instance.EnableHud();
        GameManager.Instance.State = GameState.Playing;
    }
}
