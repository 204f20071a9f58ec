/*
 * Lets the player start a conversation with one entity by pointing at it. While the pointer hovers
 * and the conversation conditions hold, the hotkey check repeats every 0.3 s and shows a "Talk"
 * prompt while the player is within distance 6. The hover handler and StartDialogue check the same
 * conditions. Pointer exit, death and fading to transparent stop that polling and hide the prompt.
 * The component deactivates itself in the map editor scene.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;

public class DialogueCollider : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    public EntityManager.DialogueController controller;
    public EntityManager.Entity entity;
    public EntityManager.BaseMobAI ai;
    public EntityManager.SpineBridge spineBridge;
    public Rigidbody2D rb;

    void Awake()
    {
        if (SceneDefinitions.Instance.scene == SceneDefinitions.Scene.MapEditor)
            gameObject.SetActive(false);
    }

    void Start()
    {
        // Se morrer, para esse coroutine
        entity.Death += Entity_Death;
        if(spineBridge)
        {
            spineBridge.FadedToOpaque += OnFadeToOpaque;
            spineBridge.FadedToTransparent += OnFadeToTransparent;
        }
    }

    /// <summary>
    /// Besides ending the prompt, death turns off physics simulation on the collider's body.
    /// </summary>
    private void Entity_Death(object sender, DamageInfoEventArgs e)
    {
        StopAllCoroutines();
        HotkeyViewer.Instance.ForceDisable();
        rb.simulated = false;
    }

    /// <summary>
    /// A transparent entity stops simulating and loses its prompt; only OnFadeToOpaque turns
    /// simulation back on.
    /// </summary>
    void OnFadeToTransparent()
    {
        rb.simulated = false;
        StopAllCoroutines();
        HotkeyViewer.Instance.ForceDisable();
    }

    void OnFadeToOpaque()
    {
        rb.simulated = true;
    }

    public void StartDialogue()
    {
        // Requires Playing state, a Normal entity, a non-aggressive AI, a controller that allows
        // conversation and a non-empty dialogue name.
        if (GameManager.Instance.State == GameState.Playing && entity.CurrentState == EntityManager.Entity.State.Normal && !ai.IsAggressive)
        {
            if (controller.CanStartConversation)
            {
                if (!string.IsNullOrEmpty(controller.dialogueName))
                {
                    controller.OpenDialogue();
                }
            }
        }
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        if (GameManager.Instance.State == GameState.Playing && entity.CurrentState == EntityManager.Entity.State.Normal && !ai.IsAggressive)
        {
            if (controller.CanStartConversation)
            {
                if (!string.IsNullOrEmpty(controller.dialogueName))
                {
                    StartCoroutine(EnableHotkey());
                }
            }
        }
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        StopAllCoroutines();
        HotkeyViewer.Instance.ForceDisable();
    }   

    /// <summary>
    /// Never ends on its own; StopAllCoroutines in the exit, death and fade handlers stops it.
    /// Aggression is checked again on every tick because it can change while the pointer hovers.
    /// </summary>
    private IEnumerator EnableHotkey()
    {
        while (true)
        {
            if (GameManager.Instance.player.Entity.CheckAllowedDistance(6) && !ai.IsAggressive)
            {
                if (!HotkeyViewer.Instance.IsForceEnabled)
                {
                    // The prompt is enabled only when it is not already force-enabled, so repeated
                    // ticks do not re-enable it.
                    HotkeyViewer.Instance.ForceEnable(LanguageManager.Instance.GetString("ui.Talk"));
                }
            }
            else
            {
                HotkeyViewer.Instance.ForceDisable();
            }

            yield return new WaitForSeconds(0.3f);
        }
    }
}
