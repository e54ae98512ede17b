/*
 * Wraps one JournalData record with a mutable JournalState, and returns the English or French
 * title and body depending on the flag given.
 */
using UnityEngine;

public class JournalEntry
{
    private JournalData data;
    public JournalState state;

    public void SetData(JournalData _data)
    {
        data = _data;
    }

    public int GetIndex()
    {
        // Returns the position set by JournalXMLLoader.CalculateIndices, not the entry's slot in
        // any filtered list.
        return data.index;
    }

    public string GetTitle(bool _isFrench)
    {
        return _isFrench ? data.title_FR : data.title;
    }

    public string GetBody(bool _isFrench)
    {
        return _isFrench ? data.body_FR : data.body;
    }
}
