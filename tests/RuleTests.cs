using System.Linq;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

/// <summary>Rules the jobs rest on that need no scene: the microwave's step events, the UI's mouse distance.</summary>
public class RuleTests
{
    public RuleTests() => Engine.Reset();

    static (bool inStep, bool start, bool end)[] Pass(AnimMgr steps, float t)
    {
        steps.FrameBegin(t, 10);
        return new[] { 2, 3, 5 }.Select(d => (steps.IsInFrame(d, out var start, out var end), start, end)).ToArray();
    }

    [Fact]
    public void StepsStartAndEndOnceEachSkippedOnesCloseAndALoopStartsAgain()
    {
        var steps = new AnimMgr();
        Assert.All(Pass(steps, 0), s => Assert.False(s.inStep));
        Assert.Equal(new[] { (true, true, false), (false, false, false), (false, false, false) }, Pass(steps, 0.1f));
        Assert.Equal(new[] { (true, false, false), (false, false, false), (false, false, false) }, Pass(steps, 0.15f));
        // Jumping to the last step closes the first and runs the skipped one whole.
        Assert.Equal(new[] { (true, false, true), (true, true, true), (true, true, false) }, Pass(steps, 0.6f));
        Assert.Equal(new[] { (false, false, false), (false, false, false), (true, false, true) }, Pass(steps, 1f));
        // Going back in time is a loop: the ended steps stay quiet, and every step runs again.
        Assert.Equal(new[] { (true, true, false), (false, false, false), (false, false, false) }, Pass(steps, 0.05f));
        Assert.Equal(new[] { (true, false, true), (true, true, false), (false, false, false) }, Pass(steps, 0.3f));
        // A loop from the middle of a step ends it, and the steps after it run whole.
        Assert.Equal(new[] { (true, true, false), (true, false, true), (true, true, true) }, Pass(steps, 0.1f));
    }

    [Fact]
    public void MouseDistanceIsTheLargestAxisDistanceOutsideAndNegativeInside()
    {
        var rect = new GameObject("Rect", typeof(RectTransform)).GetComponent<RectTransform>();
        rect.sizeDelta = new Vector2(100, 40);
        rect.position = new Vector3(500, 300, 0);
        Cursor.lockState = CursorLockMode.None;
        var point = InputSystem.actions.FindAction("Point");
        point.Set(new Vector2(500, 300));
        Assert.Equal(-20, rect.MouseDist());
        point.Set(new Vector2(570, 290));
        Assert.Equal(20, rect.MouseDist());
        point.Set(new Vector2(460, 250));
        Assert.Equal(30, rect.MouseDist());
        Cursor.lockState = CursorLockMode.Locked;
        Assert.Equal(Screen.width / 2 - 550, rect.transform.MouseDist());
    }
}
