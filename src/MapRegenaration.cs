using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using NAudio.Midi;
using UnityEngine;

/// <summary>
/// The map of a stage, built from the track's MIDI: every note-on time (in seconds, tempo changes
/// applied) is a turn of the road. The player runs it on its own clock.
/// </summary>
public class MapRegenaration : MonoBehaviour
{
    public static MapRegenaration instance;

    /// <summary>
    /// Share of the loading bar filled before the map is built; Loading fills the rest.
    /// </summary>
    public static float startFillAmount = 0.8f;

    public UISlider speedSlider;

    public ToastPerfect toastPerfectPrefab;

    public string mapId;
    public float speed;
    public int smooth;

    /// <summary>
    /// Turn times in seconds, ascending.
    /// </summary>
    public List<float> turns = new List<float>();

    /// <summary>
    /// Progress percents (0-100) of the turns nearest GameConfig.pointStar, one per star.
    /// </summary>
    public List<float> realCheckpointProcess = new List<float>();

    /// <summary>
    /// Index of the turn of each checkpoint, matching realCheckpointProcess.
    /// </summary>
    public List<int> checkpointTurns = new List<int>();

    public Player player = new Player();

    void Awake()
    {
        instance = this;
    }

    void Update()
    {
        player.Tick(Time.deltaTime);
    }

    public void Init(string mapId, float speed, int smooth)
    {
        this.mapId = mapId;
        this.speed = speed;
        this.smooth = smooth;
    }

    public IEnumerator Loading(string note, Action<bool> onDone)
    {
        player.EnableTouch(true);
        player.ResetCheckpoint();
        turns.Clear();
        realCheckpointProcess.Clear();
        checkpointTurns.Clear();

        List<float> times = null;
        try
        {
            times = ReadNoteTimes(UIManager.instance.allMidis[note]);
        }
        catch (Exception e)
        {
            UILogView.LogError("[MapRegenaration] " + note + ": " + e.Message);
        }

        if (times == null || times.Count == 0)
        {
            UILogView.LogError("[MapRegenaration] " + note + " has no notes");
            onDone(false);
            yield break;
        }

        for (int i = 0; i < times.Count; i++)
        {
            turns.Add(times[i]);
            if (i % 200 == 199)
            {
                GameUIManager.instance.imageLoad.fillAmount = Mathf.Lerp(startFillAmount, 1f, (float)i / times.Count);
                yield return null;
            }
        }

        // The checkpoint of each star is the turn whose progress is nearest that star's percent.
        foreach (var point in GameUIManager.GameConfig.pointStar)
        {
            int nearest = 0;
            for (int i = 1; i < turns.Count; i++)
            {
                if (Mathf.Abs(Progress(i) - point) < Mathf.Abs(Progress(nearest) - point))
                {
                    nearest = i;
                }
            }
            checkpointTurns.Add(nearest);
            realCheckpointProcess.Add(Progress(nearest));
        }

        GameUIManager.instance.imageLoad.fillAmount = 1f;
        UILogView.Log("[MapRegenaration] " + note + " turns: " + turns.Count + " length: " + turns[turns.Count - 1] + "s checkpoints: " + string.Join(", ", realCheckpointProcess));
        onDone(true);
    }

    /// <summary>
    /// Percent of the song (up to the last turn) at turn index.
    /// </summary>
    public float Progress(int index)
    {
        float last = turns[turns.Count - 1];
        return last > 0 ? turns[index] / last * 100f : 100f;
    }

    /// <summary>
    /// Time from the turn before (or to the turn after, for a first turn at 0): the share of it a
    /// tap is off by is what GameUIManager.GetBonusByRange judges.
    /// </summary>
    public float Gap(int index)
    {
        float gap = turns[index] - (index > 0 ? turns[index - 1] : 0f);
        if (gap <= 0f && index + 1 < turns.Count)
        {
            gap = turns[index + 1] - turns[index];
        }
        return Mathf.Max(gap, 0.01f);
    }

    /// <summary>
    /// Distinct note-on times of every track, in seconds, ascending.
    /// </summary>
    static List<float> ReadNoteTimes(byte[] bytes)
    {
        var midi = new MidiFile(new MemoryStream(bytes), false);
        var events = midi.Events.SelectMany(x => x).ToList();
        var tempos = events.OfType<TempoEvent>().OrderBy(x => x.AbsoluteTime).ToList();
        var ticks = events.Where(x => MidiEvent.IsNoteOn(x)).Select(x => x.AbsoluteTime).Distinct().OrderBy(x => x).ToList();

        var times = new List<float>();
        double ticksPerQuarter = midi.DeltaTicksPerQuarterNote;
        double seconds = 0;
        long lastTick = 0;
        double microsecondsPerQuarter = 500000;
        int tempo = 0;
        foreach (var tick in ticks)
        {
            while (tempo < tempos.Count && tempos[tempo].AbsoluteTime <= tick)
            {
                seconds += (tempos[tempo].AbsoluteTime - lastTick) * microsecondsPerQuarter / ticksPerQuarter / 1000000.0;
                lastTick = tempos[tempo].AbsoluteTime;
                microsecondsPerQuarter = tempos[tempo].MicrosecondsPerQuarterNote;
                tempo++;
            }
            times.Add((float)(seconds + (tick - lastTick) * microsecondsPerQuarter / ticksPerQuarter / 1000000.0));
        }
        return times;
    }
}

/// <summary>
/// The ball on the road: the first tap starts the run, each tap takes the next turn in its range.
/// </summary>
[Serializable]
public class Player
{
    public bool isStart;
    public bool isPause;
    public bool isCanTouch;
    public bool waitForPause;

    public Character character = new Character();

    /// <summary>
    /// Perfects in a row that raise the perfect rank by one, up to maxPerfectRank (the keys
    /// perfectMesList_0 to perfectMesList_5).
    /// </summary>
    public int perfectRow = 5;
    public int maxPerfectRank = 5;
    public int maxPerfectRanksInGame;

    public float clock;
    public float runTime;
    public int nextTurn;
    public int score;
    public int perfectCount;
    public int perfectStreak;

    // Where the next start begins: -1 from the song's start, else the index of a checkpoint turn.
    private int startTurn = -1;
    // The score and perfects when the last checkpoint was taken, given back by a continue.
    private int checkpointScore;
    private int checkpointPerfect;

    MapRegenaration map { get { return MapRegenaration.instance; } }

    /// <summary>
    /// The clock as the player hears the music: the latency setting, in seconds, behind it.
    /// </summary>
    float heardClock { get { return clock - GameUIManager.instance.latencySlider.GetValueScaled(); } }

    /// <summary>
    /// Turns taps on or off. Turning them on also leaves any run, so the next tap starts one.
    /// </summary>
    public void EnableTouch(bool enable)
    {
        isCanTouch = enable;
        if (enable)
        {
            isStart = false;
            isPause = false;
            waitForPause = false;
            character.isJumping = false;
        }
    }

    public void ResetCheckpoint()
    {
        startTurn = -1;
    }

    /// <summary>
    /// Continue after death: the next tap starts from the last checkpoint reached.
    /// </summary>
    public void Continue()
    {
        startTurn = -1;
        foreach (var turn in map.checkpointTurns)
        {
            if (turn < nextTurn)
            {
                startTurn = turn;
            }
        }
        EnableTouch(true);
    }

    public void Pause()
    {
        isPause = true;
        UIManager.instance.musicAudioSource.Pause();
    }

    public void Resume()
    {
        isPause = false;
        UIManager.instance.musicAudioSource.UnPause();
    }

    public void TouchHandle()
    {
        if (!isCanTouch || isPause || map.turns.Count == 0)
        {
            return;
        }

        if (!isStart)
        {
            StartRun();
        }

        character.Jump();

        // A tap within the widest bonus range of the next turn takes it.
        float range = Mathf.Abs(heardClock - map.turns[nextTurn]) / map.Gap(nextTurn);
        if (range > MaxRange())
        {
            return;
        }

        int bonus = GameUIManager.GetBonusByRange(range);
        score += bonus;
        if (bonus >= GameUIManager.GameConfig.pointBonus.Max(x => x.score))
        {
            perfectCount++;
            perfectStreak++;
            GameUIManager.UserData.totalPerfect++;
            maxPerfectRanksInGame = Mathf.Max(maxPerfectRanksInGame, Mathf.Min(perfectStreak / perfectRow, maxPerfectRank));
            ShowPerfect(LocalizationHelper.Key("perfect") + (perfectStreak > 1 ? " x" + perfectStreak : string.Empty));
        }
        else
        {
            perfectStreak = 0;
        }

        if (map.checkpointTurns.Contains(nextTurn))
        {
            checkpointScore = score;
            checkpointPerfect = perfectCount;
        }

        nextTurn++;
        if (nextTurn >= map.turns.Count)
        {
            EndRun(true);
        }
    }

    void StartRun()
    {
        if (startTurn >= 0)
        {
            clock = map.turns[startTurn];
            nextTurn = startTurn + 1;
            score = checkpointScore;
            perfectCount = checkpointPerfect;
        }
        else
        {
            clock = 0f;
            nextTurn = 0;
            score = 0;
            perfectCount = 0;
            maxPerfectRanksInGame = 0;
        }
        startTurn = -1;
        perfectStreak = 0;
        runTime = 0f;
        isStart = true;
        isPause = false;
        waitForPause = false;

        var music = UIManager.instance.musicAudioSource;
        music.Stop();
        music.Play();
        music.time = clock;

        UILogView.Log("[Player] start at " + clock + "s turn " + nextTurn + "/" + map.turns.Count);
    }

    public void Tick(float deltaTime)
    {
        if (!isStart || isPause)
        {
            return;
        }

        clock += deltaTime;
        runTime += deltaTime;

        // The next turn passed with no tap in time.
        if (heardClock > map.turns[nextTurn] + MaxRange() * map.Gap(nextTurn))
        {
            EndRun(false);
            return;
        }

        if (character.Tick(deltaTime) && waitForPause)
        {
            waitForPause = false;
            GameUIManager.instance.GamePause();
        }
    }

    void EndRun(bool finished)
    {
        EnableTouch(false);
        isStart = false;
        isPause = false;
        waitForPause = false;
        character.isJumping = false;
        UIManager.instance.musicAudioSource.Stop();

        int rank = finished ? 3 : map.checkpointTurns.Count(x => x < nextTurn);
        int process = finished ? 100 : (nextTurn > 0 ? Mathf.FloorToInt(map.Progress(nextTurn - 1)) : 0);
        int perfect = perfectCount * 100 / map.turns.Count;

        var userData = GameUIManager.UserData;
        if (!finished && userData.infinityLifeCountDown <= 0 && userData.currentLife > 0)
        {
            userData.currentLife--;
        }
        GameUIManager.curStage.totalPlay++;
        GameUIManager.curStage.totalTime += runTime;
        GameUIManager.instance.popupGameOver.totalPlayTime += runTime;

        UILogView.Log("[Player] " + (finished ? "finished" : "died") + " at " + clock + "s score: " + score + " perfect: " + perfect + "% rank: " + rank + " process: " + process);
        GameUIManager.instance.popupGameOver.Show(score, perfect, rank, process);
    }

    static float MaxRange()
    {
        return GameUIManager.GameConfig.pointBonus.Max(x => x.range);
    }

    void ShowPerfect(string text)
    {
        if (map.toastPerfectPrefab != null)
        {
            ToastPerfect.Show(map.toastPerfectPrefab, text);
        }
        else if (PerfectToast.instance != null)
        {
            PerfectToast.Show(text);
        }
    }
}

/// <summary>
/// The character on the ball: a tap makes it hop for jumpTime seconds.
/// </summary>
[Serializable]
public class Character
{
    public bool isJumping;
    public float jumpTime = 0.3f;

    private float jumpLeft;

    public void Jump()
    {
        isJumping = true;
        jumpLeft = jumpTime;
    }

    /// <summary>
    /// Advances the hop; true on the frame it lands.
    /// </summary>
    public bool Tick(float deltaTime)
    {
        if (!isJumping)
        {
            return false;
        }
        jumpLeft -= deltaTime;
        if (jumpLeft <= 0f)
        {
            isJumping = false;
            return true;
        }
        return false;
    }
}
