using System.IO;
using UnityEngine;

/// <summary>
/// Plays a tip conversation for each TipType, with a cooldown per type. Each tip has a timer that
/// grows every frame and through ResolvePassedTime, and ShowTip resets it. The timers are set to
/// secondsBetween in InitializeValues and Reset, so the first tip of each type can play at once.
/// Save and Load store the timers as a length-prefixed float list.
/// </summary>
public class TipManager : MonoBehaviour, IDataHandler, IPersistentSystem
{
    /// <summary>
    /// Indexed by the int value of TipType, so the order must follow the enum.
    /// </summary>
    public string[] convoNames;
    public int secondsBetween;

    private float[] timeSinceLastSaid;
    private DialogueController dialogueController;

    // Use this for initialization
    void Start ()
    {
        dialogueController = FindObjectOfType<DialogueController>();
	}
	
	// Update is called once per frame
	void Update ()
    {
		if (timeSinceLastSaid != null)
        {
            for (int i = 0; i < timeSinceLastSaid.Length; i++)
            {
                timeSinceLastSaid[i] += Time.deltaTime;
            }
        }
	}

    public void ShowTip(TipType _type, bool _checkTime = true)
    {
        // Skipping the time check lets a tip play even before the timers exist.
        if (timeSinceLastSaid != null || !_checkTime)
        {
            int index = (int)_type;
            // The time check is skipped when _checkTime is false. Otherwise the tip needs at least
            // secondsBetween seconds since it last played.
            if (!_checkTime || timeSinceLastSaid[index] >= secondsBetween)
            {
                dialogueController.ShowConversation(convoNames[index]);
                if (timeSinceLastSaid != null)
                {
                    timeSinceLastSaid[index] = 0.0f;
                }
            }
        }
    }

    public void InitializeValues()
    {
        timeSinceLastSaid = new float[(int)TipType.LAST];
        for (int i = 0; i < timeSinceLastSaid.Length; i++)
        {
            timeSinceLastSaid[i] = secondsBetween;
        }
    }

    public void Save(BinaryWriter _writer)
    {
        if (timeSinceLastSaid == null)
        {
            // An uninitialized manager saves a zeroed array of the full length.
            timeSinceLastSaid = new float[(int)TipType.LAST];
        }

        _writer.Write(timeSinceLastSaid.Length);
        for (int i = 0; i < timeSinceLastSaid.Length; i++)
        {
            _writer.Write(timeSinceLastSaid[i]);
        }
    }

    public void Load(BinaryReader _reader)
    {
        int count = _reader.ReadInt32();
        // A saved list longer than the current TipType count is cut down to that count.
        if (count > (int)TipType.LAST)
        {
            count = (int)TipType.LAST;
        }

        timeSinceLastSaid = new float[count];
        for (int i = 0; i < count; i++)
        {
            timeSinceLastSaid[i] = _reader.ReadSingle();
        }

        // A shorter saved list is padded with zeros. The new tip types then start their cooldown
        // from zero.
        if (count != (int)TipType.LAST)
        {
            float[] temp = timeSinceLastSaid;
            timeSinceLastSaid = new float[(int)TipType.LAST];
            for (int i = 0; i < Mathf.Min(timeSinceLastSaid.Length, temp.Length); i++)
            {
                timeSinceLastSaid[i] = temp[i];
            }
        }
    }

    public void Reset()
    {
        timeSinceLastSaid = new float[(int)TipType.LAST];
        for (int i = 0; i < timeSinceLastSaid.Length; i++)
        {
            timeSinceLastSaid[i] = secondsBetween;
        }
    }

    /// <summary>
    /// Adds the same amount of time to every tip's timer. The array must already exist.
    /// </summary>
    public void ResolvePassedTime(float _deltaTime)
    {
        for (int i = 0; i < timeSinceLastSaid.Length; i++)
        {
            timeSinceLastSaid[i] += _deltaTime;
        }
    }
}
