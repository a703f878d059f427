/*
 * Checks how MIDIReader loads the shipped charts: note times come out in seconds, and a missing
 * spawn file is logged while the other two files still load.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class ChartTests
{
    /// <summary>
    /// Outside a scene build, any Awake runs inside AddComponent, before these paths are set.
    /// LoadMIDI is then called with them in place. Each call leaves one more MIDIReader object in
    /// the engine's scene.
    /// </summary>
    static MIDIReader Reader(string spawnPath)
    {
        MIDIReader reader = new GameObject("MIDIReader").AddComponent<MIDIReader>();
        reader.spawnPath = spawnPath;
        reader.tapTempoPath = "tapTempo.mid";
        reader.interactionTempoPath = "interaction.mid";
        reader.LoadMIDI();
        return reader;
    }

    [Fact]
    public void LoadMIDI_reads_the_shipped_chart_in_seconds()
    {
        MIDIReader reader = Reader("spawn.mid");

        Assert.Equal(new[] { 2f, 8f, 14f }, reader.GarbageTimes);
        Assert.Equal(new[] { 1, 0, 2 }, reader.GarbagePositions);
        Assert.Equal(new[] { 5f, 11f, 17f }, reader.CoinTimes);
        Assert.Equal(new[] { 1, 2, 0 }, reader.CoinPositions);
        Assert.Equal(Enumerable.Range(1, 25).Select(beat => (float)beat), reader.TapTempoTimes);
        Assert.Equal(new[] { 20f, 25f, 21f, 23f }, new[] { reader.TurtleStartFlagTime, reader.EndGameTime, reader.LaLaMoveTime1, reader.LaLaMoveTime2 });
        // Sixteen interaction times, from 2.75 s to 17.75 s, one second apart.
        Assert.Equal(Enumerable.Range(3, 16).Select(t => t - 0.25f), reader.InteractionTimes);
        Assert.Equal(Enumerable.Repeat(0.5f, 16), reader.InteractionDurations);
    }

    [Fact]
    public void A_missing_file_logs_an_error_and_leaves_its_lists_empty()
    {
        MIDIReader reader = Reader("missing.mid");

        Assert.Contains(Engine.log, line => line.StartsWith("Error: MIDI file not found") && line.EndsWith("missing.mid"));
        Assert.Empty(reader.GarbageTimes);
        Assert.Empty(reader.CoinTimes);
        Assert.Equal(16, reader.InteractionTimes.Count);
    }
}
