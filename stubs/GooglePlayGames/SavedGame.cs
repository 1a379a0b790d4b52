// Stand-in for Google Play Games saved games (the service is not here): bytes per player and slot name in a file under
// persistentDataPath. Each slot keeps the cloud's copy and the copy this device last opened or wrote; when the cloud's copy
// has changed since (another device saved, i.e. anything that edits the cloud part of the file), opening it is a conflict.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using GooglePlayGames.BasicApi;
using Newtonsoft.Json;
using UnityEngine;

namespace GooglePlayGames.BasicApi.SavedGame
{
    public enum SavedGameRequestStatus { Success = 1, TimeoutError = -1, InternalError = -2, AuthenticationError = -3, BadInputError = -4 }

    /// <summary>
    /// Only one strategy exists here; the plugin's enum also offers others, such as UseOriginal and
    /// UseUnmerged.
    /// </summary>
    public enum ConflictResolutionStrategy { UseLongestPlaytime = 1 }

    public delegate void ConflictCallback(IConflictResolver resolver, ISavedGameMetadata original, byte[] originalData, ISavedGameMetadata unmerged, byte[] unmergedData);

    public interface IConflictResolver
    {
        void ChooseMetadata(ISavedGameMetadata chosenMetadata);
    }

    public interface ISavedGameMetadata
    {
        /// <summary>
        /// Only the timestamp is exposed; the plugin's metadata also carries the filename,
        /// description, played time and an IsOpen flag.
        /// </summary>
        DateTime LastModifiedTimestamp { get; }
    }

    public struct SavedGameMetadataUpdate
    {
        public class Builder
        {
            /// <summary>
            /// The builder here has no setters, so every update is empty; the plugin's builder can
            /// set a description, a played time and a cover image.
            /// </summary>
            public SavedGameMetadataUpdate Build() => new SavedGameMetadataUpdate();
        }
    }

    public interface ISavedGameClient
    {
        void OpenWithAutomaticConflictResolution(string filename, DataSource source, ConflictResolutionStrategy resolutionStrategy, Action<SavedGameRequestStatus, ISavedGameMetadata> callback);
        void OpenWithManualConflictResolution(string filename, DataSource source, bool prefetchDataOnConflict, ConflictCallback conflictCallback, Action<SavedGameRequestStatus, ISavedGameMetadata> completedCallback);
        void ReadBinaryData(ISavedGameMetadata metadata, Action<SavedGameRequestStatus, byte[]> completedCallback);
        void CommitUpdate(ISavedGameMetadata metadata, SavedGameMetadataUpdate updateForMetadata, byte[] updatedBinaryData, Action<SavedGameRequestStatus, ISavedGameMetadata> callback);
        void Delete(ISavedGameMetadata metadata);
    }

    sealed class SavedGameClient : ISavedGameClient
    {
        sealed class Slot
        {
            public byte[] data = new byte[0];
            public DateTime modified;
            public int version;
            public byte[] localData;
            public DateTime localModified;
            public int localVersion;
        }

        sealed class Metadata : ISavedGameMetadata
        {
            public string key;
            public DateTime LastModifiedTimestamp { get; set; }
        }

        sealed class Resolver : IConflictResolver
        {
            public Action<ISavedGameMetadata> choose;
            public void ChooseMetadata(ISavedGameMetadata chosenMetadata) => choose(chosenMetadata);
        }

        readonly PlayGamesLocalUser user;

        internal SavedGameClient(PlayGamesLocalUser user) => this.user = user;

        static string FilePath => Path.Combine(HostSettings.persistentDataPath, "PlayGamesSavedGames.json");

        static Dictionary<string, Slot> Load() =>
            File.Exists(FilePath) ? JsonConvert.DeserializeObject<Dictionary<string, Slot>>(File.ReadAllText(FilePath)) : new Dictionary<string, Slot>();

        static void Save(Dictionary<string, Slot> slots)
        {
            Directory.CreateDirectory(HostSettings.persistentDataPath);
            File.WriteAllText(FilePath, JsonConvert.SerializeObject(slots, Formatting.Indented));
        }

        // The playing time is not kept (no update sets it), so by longest playtime the two are even and the original stays.
        public void OpenWithAutomaticConflictResolution(string filename, DataSource source, ConflictResolutionStrategy resolutionStrategy, Action<SavedGameRequestStatus, ISavedGameMetadata> callback) =>
            Open(filename, (resolver, original, originalData, unmerged, unmergedData) => resolver.ChooseMetadata(original), callback);

        public void OpenWithManualConflictResolution(string filename, DataSource source, bool prefetchDataOnConflict, ConflictCallback conflictCallback, Action<SavedGameRequestStatus, ISavedGameMetadata> completedCallback) =>
            Open(filename, (resolver, original, originalData, unmerged, unmergedData) =>
                conflictCallback(resolver, original, prefetchDataOnConflict ? originalData : null, unmerged, prefetchDataOnConflict ? unmergedData : null), completedCallback);

        /// <summary>
        /// The DataSource argument the public open methods take never reaches this method, so every
        /// open reads the file whatever source was asked for.
        /// </summary>
        void Open(string filename, ConflictCallback onConflict, Action<SavedGameRequestStatus, ISavedGameMetadata> completed) => EngineLoop.Post(() =>
        {
            if (!user.authenticated)
            {
                completed(SavedGameRequestStatus.AuthenticationError, null);
                return;
            }
            string key = user.id + "/" + filename;
            var slots = Load();
            if (!slots.TryGetValue(key, out Slot slot)) slots[key] = slot = new Slot();
            if (slot.localVersion == 0 || slot.localVersion == slot.version)
            {
                Opened(slots, key, slot, completed);
                return;
            }
            var original = new Metadata { key = key, LastModifiedTimestamp = slot.localModified };
            var unmerged = new Metadata { key = key, LastModifiedTimestamp = slot.modified };
            HostLog.Write("[GooglePlayGames] conflict on " + key + ": this device's version " + slot.localVersion + ", the cloud's " + slot.version);
            onConflict(new Resolver
            {
                choose = chosen =>
                {
                    if (chosen == original)
                    {
                        slot.data = slot.localData;
                        slot.modified = slot.localModified;
                        slot.version++;
                    }
                    Opened(slots, key, slot, completed);
                }
            }, original, slot.localData, unmerged, slot.data);
        });

        static void Opened(Dictionary<string, Slot> slots, string key, Slot slot, Action<SavedGameRequestStatus, ISavedGameMetadata> completed)
        {
            slot.localData = slot.data;
            slot.localModified = slot.modified;
            slot.localVersion = slot.version;
            Save(slots);
            completed(SavedGameRequestStatus.Success, new Metadata { key = key, LastModifiedTimestamp = slot.modified });
        }

        public void ReadBinaryData(ISavedGameMetadata metadata, Action<SavedGameRequestStatus, byte[]> completedCallback) => EngineLoop.Post(() =>
        {
            Load().TryGetValue(((Metadata)metadata).key, out Slot slot);
            completedCallback(SavedGameRequestStatus.Success, slot?.localData ?? new byte[0]);
        });

        public void CommitUpdate(ISavedGameMetadata metadata, SavedGameMetadataUpdate updateForMetadata, byte[] updatedBinaryData, Action<SavedGameRequestStatus, ISavedGameMetadata> callback) => EngineLoop.Post(() =>
        {
            // updateForMetadata is ignored, so no description, playtime or cover image is stored,
            // unlike on the service.
            string key = ((Metadata)metadata).key;
            var slots = Load();
            if (!slots.TryGetValue(key, out Slot slot)) slots[key] = slot = new Slot();
            slot.data = updatedBinaryData;
            slot.modified = DateTime.Now;
            slot.version++;
            HostLog.Write("[GooglePlayGames] saved " + key + " (" + updatedBinaryData.Length + " bytes, version " + slot.version + ")");
            Opened(slots, key, slot, callback);
        });

        public void Delete(ISavedGameMetadata metadata)
        {
            var slots = Load();
            slots.Remove(((Metadata)metadata).key);
            Save(slots);
            HostLog.Write("[GooglePlayGames] deleted " + ((Metadata)metadata).key);
        }

        // Days since this player's latest save, or -1 when none is kept.
        internal int DaysSinceLastSave(string playerId)
        {
            var times = Load().Where(s => s.Key.StartsWith(playerId + "/") && s.Value.version > 0).Select(s => s.Value.modified).ToList();
            return times.Count == 0 ? -1 : (int)(DateTime.Now - times.Max()).TotalDays;
        }
    }
}
