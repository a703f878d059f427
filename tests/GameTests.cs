/*
 * Plays scenes with timed key presses and checks the game through the engine's printed log, the
 * open scene, object positions and the score. Each test opens its scene afresh through
 * Example.Play, then may go on with RunUntil in the same scene and clock with no keys. By the
 * chart, garbage falls at 2, 8 and 14 s in columns 1, 0 and 2, and coins fall at 5, 11 and 17 s in
 * columns 1, 2 and 0.
 */
using System.Linq;
using UnityEngine;
using Xunit;

// The engine stand-in is one static world: the tests take turns
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class GameTests
{
    internal static void Play(string scene, float seconds, params (float, KeyCode)[] keys) => Example.Play(scene, keys, seconds);

    internal static void RunUntil(float seconds)
    {
        while (Time.time < seconds) Engine.Frame(new KeyCode[0]);
    }

    internal static GameObject Find(string name) => Engine.Objects.FirstOrDefault(o => o.name == name);
    /// <summary>
    /// Needs the scene's GridManager2, so it works only in PlayScene.
    /// </summary>
    static Vector3 Cell(int x, int y) => Object.FindObjectOfType<GridManager2>().GetWorldPosition(x, y);

    [Fact]
    public void Space_on_Main_opens_PlayScene_after_the_transition_and_Escape_goes_back()
    {
        Play("Main", 2f, (0.5f, KeyCode.Space));
        Assert.Equal("PlayScene", Engine.sceneName);
        Assert.Contains("Transition Animator: Start", Engine.log);

        Play("EndingBad", 2f, (0.5f, KeyCode.Escape));
        Assert.Equal("Main", Engine.sceneName);

        Play("EndingWin", 0.1f);
        Object.FindObjectOfType<Scenes>().LoadNextScene();
        RunUntil(1.2f);
        Assert.Equal("Main", Engine.sceneName);
    }

    [Fact]
    public void Keys_inside_a_window_move_Bobo_and_send_a_bubble_up_from_his_column_while_items_fall()
    {
        // Bobo starts in column 1. D at 3 s moves him to column 2, and J at 4 s sends a garbage
        // bubble up from there. Both keys fall inside interaction windows, which by the chart open
        // at 2.75, 3.75, ... s and last 0.5 s.
        Play("PlayScene", 4.5f, (3f, KeyCode.D), (4f, KeyCode.J));

        Assert.Equal(Cell(2, 0), Find("Bobo").transform.position);
        Assert.Equal(new[] { "Sound: correct.wav", "Bobo Animator: BubbleGarbage", "Sound: correct.wav" },
            Engine.log.Where(line => line.StartsWith("Sound") || line.StartsWith("Bobo")));
        Vector3 bubble = Find("GarbageBubble(Clone)").transform.position;
        Assert.Equal(Cell(2, 1).x, bubble.x);
        Assert.Equal(Cell(2, 1).y + 1f, bubble.y, 0.05f);
        Vector3 garbage = Find("Garbage(Clone)").transform.position;
        Assert.Equal(Cell(1, 7).x, garbage.x);
        Assert.Equal(Cell(1, 7).y - 2.5f, garbage.y, 0.05f);

        // The test expects an item moved below y = -20 to be gone by 4.6 s.
        Find("Garbage(Clone)").transform.position = new Vector3(garbage.x, -20.1f, 0);
        RunUntil(4.6f);
        Assert.Null(Find("Garbage(Clone)"));
    }

    [Fact]
    public void A_key_outside_a_window_is_an_invalid_move()
    {
        // 4.5 s and 4.6 s fall between the window that ends at 4.25 s and the one that opens at
        // 4.75 s, so Bobo stays in column 1.
        Play("PlayScene", 4.7f, (4.5f, KeyCode.J), (4.6f, KeyCode.A));

        Assert.Equal(new[] { "Bobo Animator: InvalidMove", "Sound: invalid.wav", "Bobo Animator: InvalidMove", "Sound: invalid.wav" },
            Engine.log.Where(line => line.StartsWith("Sound") || line.StartsWith("Bobo")));
        Assert.Null(Find("GarbageBubble(Clone)"));
        Assert.Equal(Cell(1, 0), Find("Bobo").transform.position);
    }

    [Fact]
    public void A_bubble_that_meets_its_own_type_catches_it_and_flies_off()
    {
        // J at 3 s sends a garbage bubble up column 1, under the garbage of 2 s.
        Play("PlayScene", 5f, (3f, KeyCode.J));
        Assert.Contains("GarbageBubble(Clone) Animator: BubbleCombine", Engine.log);
        Assert.Null(Find("Garbage(Clone)"));
        Assert.Equal(1, ScoreDisplay.Instance.score);

        RunUntil(6.5f);
        Assert.Null(Find("GarbageBubble(Clone)"));
    }

    [Fact]
    public void A_bubble_that_meets_the_other_type_breaks_and_one_past_the_top_is_destroyed()
    {
        // The coin bubble of 3 s meets the garbage in column 1. A at 4 s moves Bobo to column 0,
        // and K at 5 s sends another bubble up that column.
        Play("PlayScene", 5.1f, (3f, KeyCode.K), (4f, KeyCode.A), (5f, KeyCode.K));
        Assert.Contains("CoinBubble(Clone) Animator: BubbleBreak", Engine.log);
        Assert.NotNull(Find("Garbage(Clone)"));
        Assert.Equal(0, ScoreDisplay.Instance.score);
        Assert.Single(Engine.Objects, o => o.name == "CoinBubble(Clone)");
        Assert.Equal(Cell(0, 1).x, Find("CoinBubble(Clone)").transform.position.x);
        RunUntil(9.5f);
        Assert.Null(Find("CoinBubble(Clone)"));
    }

    [Fact]
    public void The_score_shows_a_digit_a_slot_and_hides_the_unused_slots()
    {
        Play("PlayScene", 0.1f);
        ScoreDisplay.Instance.score = 12;
        RunUntil(0.2f);

        Assert.Equal(new[] { "1", "2" }, new[] { "ScoreSlot0", "ScoreSlot1" }.Select(slot => Find(slot).GetComponent<SpriteRenderer>().sprite.name));
        Assert.False(Find("ScoreSlot2").activeSelf);
    }

    [Fact]
    public void The_turtle_waves_the_LaLas_move_and_four_catches_of_six_win()
    {
        // The catches are: J at 3 s for the column 1 garbage, K at 6 s for the column 1 coin, A
        // then J at 9 s for the column 0 garbage, and D, D then K at 12 s for the column 2 coin.
        Play("PlayScene", 24.5f, (3f, KeyCode.J), (6f, KeyCode.K), (7f, KeyCode.A), (9f, KeyCode.J), (10f, KeyCode.D), (11f, KeyCode.D), (12f, KeyCode.K));
        Assert.Equal(4, ScoreDisplay.Instance.score);
        Assert.Contains("Turtle Animator: WaveFlag", Engine.log);
        Assert.Equal(new[] { -6f, -6f, 6f, 6f }, new[] { "LaLa1", "LaLa2", "LaLa3", "LaLa4" }.Select(name => Find(name).transform.position.x));

        // The chart ends the game at 25 s.
        RunUntil(26.5f);
        Assert.Equal("EndingWin", Engine.sceneName);
    }

    [Fact]
    public void Three_catches_of_six_end_badly()
    {
        // Only the first three catches of the winning run.
        Play("PlayScene", 26.5f, (3f, KeyCode.J), (6f, KeyCode.K), (7f, KeyCode.A), (9f, KeyCode.J));
        Assert.Equal("EndingBad", Engine.sceneName);
    }

    [Fact]
    public void PlaySFX_plays_the_clip_of_the_named_sound()
    {
        Play("PlayScene", 0.1f);
        SoundManager.Instance.PlaySFX("Invalid");
        Assert.Equal("Sound: invalid.wav", Engine.log.Last());
    }

    [Fact]
    public void The_animation_controls_set_Bobos_parameters()
    {
        Play("PlayScene", 0.1f);
        AnimationController controller = Find("Bobo").GetComponent<AnimationController>();
        controller.TriggerMoveAnimation();
        controller.StopMoveAnimation();
        controller.TriggerBubbleCoinAnimation();
        controller.TriggerBubbleTrashAnimation();
        controller.TriggerInvalidMoveAnimation();

        // Substring(15) drops the "Bobo Animator: " prefix.
        Assert.Equal(new[] { "IsMoving = True", "IsMoving = False", "BubbleCoin", "BubbleTrash", "InvalidMove" },
            Engine.log.Where(line => line.StartsWith("Bobo Animator: ")).Select(line => line.Substring(15)));
    }
}
