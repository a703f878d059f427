/*
 * Tests drive the grid scenes through set times and key presses, then check object positions, cell
 * state and the engine log. Objects are renamed before they act, so that log lines such as "Name
 * Animator: Clip" can be tied to one object. RunUntil continues the same run between checks.
 */
using System.Linq;
using UnityEngine;
using Xunit;
using static GameTests;

public class GridTests
{
    const float rowHeight = 1.125f; // 90% of the camera's 10 units of height, in 8 rows

    [Fact]
    public void On_each_beat_items_step_down_and_bubbles_up_and_a_bubble_combines_with_its_own_type()
    {
        Play("GridPlayScene", 4.5f, (3f, KeyCode.J));
        GridManager grid = Object.FindObjectOfType<GridManager>();
        // Before the next beat, cells (1,5) and (1,2) hold items and cell (1,3) between them is
        // empty.
        Assert.False(grid.IsCellEmpty(1, 5));
        Assert.False(grid.IsCellEmpty(1, 2));
        Assert.True(grid.IsCellEmpty(1, 3));
        Vector3 garbage = Find("Garbage(Clone)").transform.position;
        GameObject catching = Find("GarbageBubble(Clone)");
        catching.name = "Catching";
        Vector3 bubble = catching.transform.position;
        grid.SpawnGarbageBubble(2); // the last bubble sent is another one

        RunUntil(5.5f);
        // One beat from 4.5 to 5.5 moves the garbage down exactly one row and the renamed bubble
        // up one row, within 0.001.
        Assert.Equal(garbage.y - rowHeight, Find("Garbage(Clone)").transform.position.y, 0.001f);
        Assert.Equal(bubble.y + rowHeight, catching.transform.position.y, 0.001f);

        RunUntil(6.1f);
        // By 6.1 the two have met, so the combine clip is logged under the renamed object's name
        // and the garbage is gone.
        Assert.Contains("Catching Animator: BubbleCombine", Engine.log);
        Assert.Null(Find("Garbage(Clone)"));

        grid.SpawnCoinBubble(1);
        // Last picks the bubble just spawned, so its name tells it apart from the one spawned
        // next.
        Engine.Objects.Last(o => o.name == "CoinBubble(Clone)").name = "CatchingCoin";
        grid.SpawnCoinBubble(2);
        RunUntil(9.1f);
        Assert.Contains("CatchingCoin Animator: BubbleCombine", Engine.log);
    }

    [Fact]
    public void A_bubble_that_meets_the_other_type_breaks()
    {
        Play("GridPlayScene", 5.5f, (4f, KeyCode.K));
        Find("CoinBubble(Clone)").name = "Breaking";
        Object.FindObjectOfType<GridManager>().SpawnCoinBubble(0); // the last bubble sent is another one
        RunUntil(6.5f);
        Assert.Contains("Breaking Animator: BubbleBreak", Engine.log);
        Assert.Null(Find("Breaking"));
        Assert.NotNull(Find("Garbage(Clone)"));
    }

    [Fact]
    public void Only_one_action_counts_in_an_interaction_window()
    {
        // D at 3.0 is accepted. J at 3.1 falls in the same window and is rejected. J at 4.0 falls
        // in a new window and is accepted.
        Play("GridPlayScene", 4.1f, (3f, KeyCode.D), (3.1f, KeyCode.J), (4f, KeyCode.J));
        Assert.Equal(new[] { "Sound: correct.wav", "Bobo Animator: InvalidMove", "Sound: invalid.wav", "Bobo Animator: BubbleGarbage", "Sound: correct.wav" },
            Engine.log.Where(line => line.StartsWith("Sound") || line.StartsWith("Bobo")));
        // Only one garbage bubble exists, so the rejected press spawned nothing.
        Assert.Single(Engine.Objects, o => o.name == "GarbageBubble(Clone)");
    }

    [Fact]
    public void GridManagerTest_drops_garbage_column_by_column_and_moves_the_grid()
    {
        Play("GridTestScene", 3.5f);
        Vector3[] garbage = Engine.Objects.Where(o => o.name == "Garbage(Clone)").Select(o => o.transform.position).ToArray();

        Assert.Equal(3, garbage.Length);
        Assert.True(garbage[0].x < garbage[1].x && garbage[1].x < garbage[2].x);
        // Each column's garbage sits one row below the column to its right, so the drops are
        // staggered from left to right.
        Assert.Equal(garbage[1].y - rowHeight, garbage[0].y, 0.001f);
        Assert.Equal(garbage[2].y - rowHeight, garbage[1].y, 0.001f);

        RunUntil(12.5f); // the first three are at the bottom, and the next three have come down on them
        Assert.Equal(3, Engine.Objects.Count(o => o.name == "Garbage(Clone)" && o.transform.position.y < -3.9f));
    }
}
