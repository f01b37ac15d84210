// Rules of the small parts that need no other game class: the inverted sky mesh, the console log buffer, smooth noise
// and the mission record.
using UnityEngine;
using Xunit;

public class SmallPartsTests : Scene
{
    [Fact]
    public void InvertMeshTurnsTheMeshInsideOut()
    {
        // One triangle with one UV and one normal is enough to see each of the three inversions.
        var sky = new GameObject("Sky");
        Mesh mesh = sky.AddComponent<MeshFilter>().mesh;
        mesh.triangles = new[] { 0, 1, 2 };
        mesh.uv = new[] { new Vector2(0.25f, 0.5f) };
        mesh.normals = new[] { Vector3.up };
        sky.AddComponent<dalvevikInvertMesh>();
        Engine.Step();
        // The winding order is reversed, which turns the faces inward.
        Assert.Equal(new[] { 2, 1, 0 }, mesh.triangles);
        // The u coordinate is mirrored, 1 - 0.25 = 0.75, and v is left unchanged.
        Assert.Equal(new Vector2(0.75f, 0.5f), mesh.uv[0]);
        // Each normal is negated.
        Assert.Equal(Vector3.down, mesh.normals[0]);
    }

    [Fact]
    public void ConsoleLogKeepsOnlyItsNewestLines()
    {
        var log = new ConsoleLog();
        // Adding 103 lines to a buffer that holds 100 drops the three oldest, 0 to 2, so the log
        // now starts with 3.
        for (int i = 0; i < 103; i++) log.Add(i + "\n");
        Assert.Equal(100, log.list.Count);
        Assert.StartsWith("3\n4\n", log.GetLog());
        log.Clear();
        Assert.Equal("", log.GetLog());
    }

    [Fact]
    public void SmoothRandomChangesSmoothlyWithTime()
    {
        Vector3 first = SmoothRandom.GetVector3(10f);
        Vector3 previous = first;
        float largestStep = 0f;
        for (int i = 0; i < 120; i++)
        {
            Engine.Step();
            Vector3 now = SmoothRandom.GetVector3(10f);
            // The largest change between consecutive steps is tracked, while the value across all
            // 120 steps must still move.
            largestStep = Mathf.Max(largestStep, (now - previous).magnitude);
            previous = now;
        }
        Assert.NotEqual(first, previous);
        Assert.True(largestStep < 0.05f, "step " + largestStep);
    }

    [Fact]
    public void MissionDataReadsAndWritesItsRecord()
    {
        // Fields are read by comma position: coords and status are the fourth and fifth fields,
        // here "2" and "3".
        var full = new dalvevikMissionData("m1,guid,Rescue,2,3,started");
        Assert.Equal("2", full.missionCoords);
        Assert.Equal("3", full.missionStatus);
        var partial = new dalvevikMissionData("m1,abc");
        Assert.Equal("abc", partial.missionGUID);
        // Missing fields are written back empty, which keeps five comma-separated slots.
        Assert.Equal("m1,abc,,,", partial.ToString());
    }
}
