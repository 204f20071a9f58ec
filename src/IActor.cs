/// <summary>
/// Something that takes part in a dialogue: it is found by its actor name, and shows its lines and
/// choices as speech bubbles.
/// </summary>
public interface IActor
{
    string ActorName { get; }
    Gender Gender { get; }
    void InitDialogue();
    void FinishDialogue();
    SpeechBubble DialogueTalk(string text, string sound);
    SpeechBubble DialogueTalk(string text, string animation, string sound);
    SpeechBubble DialogueChoice(string[] choices, string sound);
}
