/*
 * Keeps a static registry of enabled fixtures, which add themselves on enable and drop out on
 * disable. GetNearestFixture searches it for the closest fixture of a given type to a world point.
 */
using System.Collections.Generic;
using UnityEngine;

public class Fixture : MonoBehaviour
{
    [SerializeField]
    private FixtureType Type;

    public bool InEditorOnly;

    private const float snapDistance = 1f;

    public static List<Fixture> Fixtures = new List<Fixture>();

    private void OnEnable()
    {
        Fixtures.Add(this);
    }

    private void OnDisable()
    {
        Fixtures.Remove(this);
    }

    public static Fixture GetNearestFixture(Vector3 worldPos, FixtureType type)
    {
        Fixture result = null;
        // Starting the best distance at snapDistance means only fixtures strictly closer than 1
        // unit can match; with none in range the result stays null.
        float bestDistance = snapDistance;
        for (int i = 0; i < Fixtures.Count; i++)
        {
            if (Fixtures[i].Type == type)
            {
                float distance = Vector3.Distance(worldPos, Fixtures[i].transform.position);
                if (distance < bestDistance)
                {
                    result = Fixtures[i];
                    bestDistance = distance;
                }
            }
        }
        return result;
    }
}
