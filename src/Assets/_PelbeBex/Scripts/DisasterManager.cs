/*
 * Collects every disaster component from the inspector arrays, grouped by DisasterType, and runs
 * them against lists of controllers on request. It keeps a global count of disasters in progress.
 * The individual disasters call OnDisasterStarted and OnDisasterEnded to update that count. Save
 * and Load write the count first and then let each disaster handle its own state, in a fixed
 * type-and-list order.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class DisasterManager : MonoBehaviour, IDataHandler
{
    public int happinessThreshold;
    public GameObject[] randomDisasterObjs;
    public GameObject[] buildingDisasterObjs;
    public GameObject[] populationDisasterObjs;
    public GameObject[] roverDisasterObjs;
    public GameObject[] specialistDisasterObjs;

    /// <summary>
    /// Filled once by Initialize. It has one list per DisasterType from GENERIC up to, but not
    /// including, COUNT.
    /// </summary>
    private Dictionary<DisasterType, List<IDisaster>> disasters;
    private bool isInitialized;
    private int activeDisasterCount;

    private void Start()
    {
        Initialize();
    }

    private void Initialize()
    {
        // Start, InitializeValues and Load can each reach this point, and the flag keeps the lists
        // from being built twice.
        if (!isInitialized)
        {
            disasters = new Dictionary<DisasterType, List<IDisaster>>();
            for (DisasterType i = DisasterType.GENERIC; i < DisasterType.COUNT; i += 1)
            {
                disasters[i] = new List<IDisaster>();
                GameObject[] subs = null;
                if (i == DisasterType.GENERIC)
                {
                    subs = randomDisasterObjs;
                }
                else if (i == DisasterType.BUILDING)
                {
                    subs = buildingDisasterObjs;
                }
                else if (i == DisasterType.POPULATION)
                {
                    subs = populationDisasterObjs;
                }
                else if (i == DisasterType.ROVER)
                {
                    subs = roverDisasterObjs;
                }
                else if (i == DisasterType.SPECIALIST)
                {
                    subs = specialistDisasterObjs;
                }

                // Each inspector object must carry an IDisaster component. Its order in the array
                // sets the order used for checks and for save data.
                for (int j = 0; j < subs.Length; j++)
                {
                    disasters[i].Add(subs[j].GetComponent<IDisaster>());
                }
            }

            isInitialized = true;
        }
    }

    // Update is called once per frame
    void Update ()
    {
		
	}

    public void OnDisasterStarted()
    {
        activeDisasterCount += 1;
    }

    public void OnDisasterEnded()
    {
        activeDisasterCount -= 1;
        // Extra end calls cannot drive the count negative; for example, ending at 0 leaves 0.
        if (activeDisasterCount < 0)
        {
            activeDisasterCount = 0;
        }
    }

    public int GetActiveDisasterCount()
    {
        return activeDisasterCount;
    }

    /// <summary>
    /// Walks the controllers in the outer loop and the disasters in the inner loop, and returns
    /// after the first successful start. At most one disaster starts per call, on the earliest
    /// controller that some disaster accepts.
    /// </summary>
    public void ForceStartDisaster(DisasterType _type, Object[] _controllers)
    {
        List<IDisaster> typeList = new List<IDisaster>();
        if (disasters.TryGetValue(_type, out typeList))
        {
            for (int i = 0; i < _controllers.Length; i++)
            {
                for (int j = 0; j < typeList.Count; j++)
                {
                    if (typeList[j].StartIfAble(_controllers[i]))
                    {
                        return;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Every disaster of the type is rolled against every controller, with no early exit. A single
    /// call can therefore start several disasters, and the result is true if any roll hit.
    /// </summary>
    public bool CheckDisasters(DisasterType _type, Object[] _controllers, bool _startIfHappens = true)
    {
        bool returnVal = false;
        List<IDisaster> typeList = new List<IDisaster>();
        if (disasters.TryGetValue(_type, out typeList))
        {
            for (int i = 0; i < typeList.Count; i++)
            {
                for (int j = 0; j < _controllers.Length; j++)
                {
                    // The call sits on the right of the |=, so it runs even after returnVal is
                    // already true.
                    returnVal |= typeList[i].CheckIfHappened(_controllers[j], _startIfHappens);
                }
            }
        }

        return returnVal;
    }

    public void InitializeValues()
    {
        Initialize();
    }

    public void Save(BinaryWriter _writer)
    {
        _writer.Write(activeDisasterCount);

        // The loop order must match Load exactly, and the inspector lists must be the same when
        // loading. Otherwise each disaster reads another disaster's bytes.
        for (DisasterType i = DisasterType.GENERIC; i < DisasterType.COUNT; i += 1)
        {
            for (int j = 0; j < disasters[i].Count; j++)
            {
                disasters[i][j].Save(_writer);
            }
        }
    }

    public void Load(BinaryReader _reader)
    {
        // Initialize runs here because Load may come before Start, and the lists are needed to
        // route the reads.
        Initialize();
        activeDisasterCount = _reader.ReadInt32();

        for (DisasterType i = DisasterType.GENERIC; i < DisasterType.COUNT; i += 1)
        {
            for (int j = 0; j < disasters[i].Count; j++)
            {
                disasters[i][j].Load(_reader);
            }
        }
    }

    public void Reset()
    {
        
    }
}
