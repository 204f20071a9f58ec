/// <summary>
/// Shows a prompt object when a collider with tagName enters this trigger and the NPC can talk, and
/// keeps the new-quest and ongoing-quest icons in step with QuestMark. The component acts only in
/// Region scenes. Start subscribes to game-state, death, aggression and Spine fade events, and
/// OnDestroy removes those subscriptions. The showing field remembers that the tagged collider is
/// in range, so the prompt can return when play resumes or the sprite turns opaque again. Rigidbody
/// simulation is turned off for NPCs that cannot converse and while the sprite is transparent.
/// </summary>
public class ShowNearTag : UnityEngine.MonoBehaviour {
    public string tagName;
    public UnityEngine.GameObject objToShow;

    public EntityManager.Entity entity;
    public EntityManager.BaseMobAI ai;
    public EntityManager.DialogueController dlgController;
    public EntityManager.SpineBridge spineBridge;

    public UnityEngine.Rigidbody2D rb;
    public UnityEngine.SpriteRenderer newQuestIcon;
    public UnityEngine.SpriteRenderer ongoingQuestIcon;

    private bool showing;

    void Start() {
        // The prompt stays hidden until a tagged collider enters.
        objToShow.gameObject.SetActive(false);

        if (SceneDefinitions.Instance.scene == SceneDefinitions.Scene.Region) {
            // Without a dialogue controller that allows conversation and names a dialogue, the
            // body stops simulating, so no trigger events reach this NPC.
            if (dlgController == null || !dlgController.allowConversation || string.IsNullOrEmpty(dlgController.dialogueName)) {
                GetComponent<UnityEngine.Rigidbody2D>().simulated = false;
            }

            GameManager.Instance.StateChanged += StateChanged;
            entity.Death += Entity_Death;
            ai.StartAgressiveness += Ai_StartAgressiveness;

            if (spineBridge) {
                spineBridge.FadedToOpaque += OnFadeToOpaque;
                spineBridge.FadedToTransparent += OnFadeToTransparent;
            }

            // Icons are set at start, before the player comes near, so marks are visible from a
            // distance.
            UpdateQuestMarks();
        }
    }

    void OnDestroy() {
        if (GameManager.Instance != null) {
            GameManager.Instance.StateChanged -= StateChanged;
        }
        if (entity != null) {
            entity.Death -= Entity_Death;
        }
        if (ai != null) {
            ai.StartAgressiveness -= Ai_StartAgressiveness;
        }
        // spineBridge is tested with Unity's implicit bool, so a destroyed bridge counts as
        // absent.
        if (spineBridge) {
            spineBridge.FadedToOpaque -= OnFadeToOpaque;
            spineBridge.FadedToTransparent -= OnFadeToTransparent;
        }
    }

    /// <summary>
    /// Icons are updated only when both icons are assigned. A single visible icon is centred at x
    /// 0. When both are visible, they sit side by side at −0.05 and 0.07. When neither is visible,
    /// positions are left unchanged.
    /// </summary>
    private void UpdateQuestMarks() {
        if (newQuestIcon && ongoingQuestIcon) {
            newQuestIcon.enabled = QuestMark.CheckNewQuest(entity.id);
            ongoingQuestIcon.enabled = QuestMark.CheckOngoingQuest(entity.id);

            if (newQuestIcon.enabled && !ongoingQuestIcon.enabled) {
                UnityEngine.Vector3 pos = newQuestIcon.transform.localPosition;
                pos.x = 0f;
                newQuestIcon.transform.localPosition = pos;
            } else if (!newQuestIcon.enabled && ongoingQuestIcon.enabled) {
                UnityEngine.Vector3 pos = ongoingQuestIcon.transform.localPosition;
                pos.x = 0f;
                ongoingQuestIcon.transform.localPosition = pos;
            }else if (newQuestIcon.enabled && ongoingQuestIcon.enabled) {
                UnityEngine.Vector3 pos = newQuestIcon.transform.localPosition;
                pos.x = -0.05f;
                newQuestIcon.transform.localPosition = pos;
                pos = ongoingQuestIcon.transform.localPosition;
                pos.x = 0.07f;
                ongoingQuestIcon.transform.localPosition = pos;
            }
        }
    }

    private void OnFadeToTransparent() {
        rb.simulated = false;
        objToShow.gameObject.SetActive(false);
    }

    private void OnFadeToOpaque() {
        // Restores simulation using the same conversation rule Start applies.
        rb.simulated = dlgController != null && dlgController.allowConversation && !string.IsNullOrEmpty(dlgController.dialogueName);

        // The prompt returns only if the tagged collider is still in range.
        if (showing) {
            objToShow.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Aggression clears showing and hides the prompt and both icons.
    /// </summary>
    private void Ai_StartAgressiveness() {
        showing = false;
        objToShow.gameObject.SetActive(false);

        if (newQuestIcon) {
            newQuestIcon.enabled = false;
        }
        if (ongoingQuestIcon) {
            ongoingQuestIcon.enabled = false;
        }
    }

    /// <summary>
    /// Death hides the prompt and the ongoing icon but leaves the new-quest icon in its current
    /// state.
    /// </summary>
    private void Entity_Death(object sender, DamageInfoEventArgs e) {
        showing = false;
        objToShow.gameObject.SetActive(false);

        if (ongoingQuestIcon) {
            ongoingQuestIcon.enabled = false;
        }
    }

    void OnTriggerEnter2D(UnityEngine.Collider2D collision) {
        if (SceneDefinitions.Instance.scene == SceneDefinitions.Scene.Region) {
            if (collision.gameObject.CompareTag(tagName)) {
                // The prompt needs the entity in its Normal state, not aggressive, and allowed to
                // converse with a named dialogue.
                if (entity.CurrentState == EntityManager.Entity.State.Normal && !ai.IsAggressive && dlgController.allowConversation && !string.IsNullOrEmpty(dlgController.dialogueName)) {
                    // showing is set even when the game is not in the Playing state, so
                    // StateChanged can show the prompt later.
                    showing = true;

                    if (GameManager.Instance.State == GameState.Playing) {
                        objToShow.gameObject.SetActive(true);
                        UpdateQuestMarks();
                    }
                }
            }
        }
    }

    /// <summary>
    /// Leaving hides the prompt whatever state the entity is in.
    /// </summary>
    void OnTriggerExit2D(UnityEngine.Collider2D collision) {
        if (SceneDefinitions.Instance.scene == SceneDefinitions.Scene.Region) {
            if (collision.gameObject.CompareTag(tagName)) {
                showing = false;
                objToShow.gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Acts only while the entity is in its Normal state. Playing brings the prompt back if it is
    /// in range and recomputes the icons. Any other state hides the prompt and both icons.
    /// </summary>
    void StateChanged(GameState state) {
        if (entity.CurrentState == EntityManager.Entity.State.Normal) {
            if (SceneDefinitions.Instance.scene == SceneDefinitions.Scene.Region) {
                switch (state) {
                    case GameState.Playing:
                        if (showing) {
                            objToShow.gameObject.SetActive(true);
                        }
                        UpdateQuestMarks();
                        break;
                    default:
                        if (showing) {
                            objToShow.gameObject.SetActive(false);
                        }
                        if (newQuestIcon) {
                            newQuestIcon.enabled = false;
                        }
                        if (ongoingQuestIcon) {
                            ongoingQuestIcon.enabled = false;
                        }
                        break;
                }
            }
        }
    }
}
