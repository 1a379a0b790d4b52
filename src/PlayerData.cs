/*
 * Defines the serializable save and content records: UserData adds local config and tracks on top
 * of PlayerOnCloud, which adds progress fields to PlayerBase's identity fields and stage list.
 * TrackBase holds the track fields written to the database and Track adds descriptive text on top.
 * CharacterData and MapData each carry an id with an unlock threshold and flag.
 */
using System.Collections.Generic;
using UnityEngine;
using System;

[Serializable]
public class UserData : PlayerOnCloud
{
	public GameConfig gameConfig;
	public List<Track> tracks;

    /// <summary>
    /// Base constructors run first, so PlayerBase's stages list is made and then replaced by a new
    /// empty one here.
    /// </summary>
    public UserData() 
    {
        gameConfig = new GameConfig();
        stages = new List<Stage>();
        tracks = new List<Track>();
        // Reads lifeMax from the GameConfig just built, so gameConfig must be assigned before this
        // line.
        currentLife = gameConfig.lifeMax;
        currentChar = 0;
        currentMap = 0;
    }
}

[Serializable]
public class PlayerOnCloud : PlayerBase
{
	public int currentLife;
    public int currentLifeCountDown;
    public long infinityLifeCountDown;
    public int lastPlayStage;
    public bool isRated;
    public int currentChar;
    public int currentMap;
	public int totalCoin;
	public long totalPerfect;
    public string ABtesting = string.Empty;

    public PlayerOnCloud() { }
}

[Serializable]
public class PlayerBase
{
    public string id;
    public string email;
    public string name;
    public bool removedAds;
    public bool vip;
    public string updateTime;
    public List<Stage> stages;

    public PlayerBase() 
    {
        updateTime = new DateTime().ToString();
        stages = new List<Stage>();
    }
}

[Serializable]
public class Stage
{
    public int numb;
    public string id;
    public int perfect;
    public int process;
    public int rank;
    public long totalPlay;
    public float totalTime;
    public int unlock;
    public long unlockTemp;
    public int bestScore;
    /// <summary>
    /// Defaults to 9999, the same start value TrackBase gives its index.
    /// </summary>
    public int index = 9999;
}

[Serializable]
public class GameContentData
{
	public List<Track> data;
}

[Serializable]
public class Track : TrackBase
{
    public string artist;
    public string source;
    public string note;
    public string sourceUrl;

    public Track() { }
}

[Serializable]
public class TrackBase
{
    public int index;
    public string id;
    public string name;
    public string urlAudio;
    public string urlMidi;
    public bool isPublished;
    public string updateTime;
    public float speed;
    public int level;
    public int smoothCam;
    public float[] zoomCam;

    public TrackBase()
    {
        index = 9999;
        id = string.Empty;
        name = "coming soon...";
        speed = 0.135f;
        smoothCam = 5;
        zoomCam = new float[] { 8, 5, 6, 9, 10 };
        updateTime = new DateTime().ToString();
    }

    /// <summary>
    /// The defaults set first are overwritten by the track's own fields.
    /// </summary>
    public TrackBase(Track track)
    {
        index = 9999;
        id = string.Empty;
        name = "coming soon...";
        speed = 0.135f;
        smoothCam = 5;
        zoomCam = new float[] { 8, 5, 6, 9, 10 };
        updateTime = new DateTime().ToString();

        index = track.index;
        id = track.id;
        name = track.name;
        urlAudio = track.urlAudio;
        urlMidi = track.urlMidi;
        isPublished = track.isPublished;
        updateTime = track.updateTime;
        speed = track.speed;
        level = track.level;
        smoothCam = track.smoothCam;
        // The array is assigned, not copied, so this TrackBase and the track share one zoomCam
        // array.
        zoomCam = track.zoomCam;
    }
}

[Serializable]
public class CharacterData
{
    public string id;
    /// <summary>
    /// Set by CharacterListView.FillData and compared by CharacterView.FillData with the sum of
    /// stage ranks, which also sets isUnlocked.
    /// </summary>
    public int valueToUnlock;
    public bool isUnlocked;

    public CharacterData() { }
}

[Serializable]
public class MapData
{
    public string id;
    public int valueToUnlock;
    public bool isUnlocked;

    public MapData() { }
}
