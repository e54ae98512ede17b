/*
 * Receives callbacks, keyed by conversation index, as a conversation starts, delivers each line,
 * pauses, resumes and ends.
 */
using UnityEngine;

public interface IDialogueConversationHandler
{
    void OnConversationStarted(int _index);
    void OnNewLine(int _index, DialogueLine _line);
    void OnConversationPaused(int _index);
    void OnConversationResumed(int _index);
    void OnConversationEnded(int _index);
}
