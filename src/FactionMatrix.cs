/// <summary>
/// Lazily created singleton table of which factions attack which, indexed as [attacker, defender]
/// by casting Faction to int. The pairs 3–4, 1–5 and 5–6 are mutual, and faction 2 is mutually
/// hostile with 0, 1, 3, 4 and 5; every other pair is false. Values outside 0–6 throw
/// IndexOutOfRangeException.
/// </summary>
public class FactionMatrix
{
    private bool[,] matrix;
    static FactionMatrix instance;

    public FactionMatrix()
    {
        // id = attacker
        // value = who will be defenders
        matrix = new bool[7, 7];

        matrix[3, 4] = true;
        matrix[4, 3] = true;
        matrix[5, 1] = true;
        matrix[1, 5] = true;
        matrix[5, 6] = true;
        matrix[6, 5] = true;

        matrix[2, 0] = true;
        matrix[2, 1] = true;
        matrix[2, 3] = true;
        matrix[2, 4] = true;
        matrix[2, 5] = true;

        matrix[0, 2] = true;
        matrix[1, 2] = true;
        matrix[3, 2] = true;
        matrix[4, 2] = true;
        matrix[5, 2] = true;
    }

    public bool Get(Faction attack, Faction who)
    {
        return matrix[(int)attack, (int)who];
    }

    public static FactionMatrix Instance
    {
        get
        {
            if (instance == null)
                instance = new FactionMatrix();

            return instance;
        }
    }
}
