// Stand-in for the Google Play Games plug-in: a plain stand-in of the game's cloud save server. It
// keeps committed bytes per file name in memory; a second copy of a file that waits there (as another
// device would leave it) is handed to the conflict callback at the next open.
using System;
using System.Collections.Generic;
using GooglePlayGames.BasicApi;
using GooglePlayGames.BasicApi.SavedGame;

namespace GooglePlayGames
{
    public class PlayGamesPlatform
    {
        public static PlayGamesPlatform Instance { get; } = new PlayGamesPlatform();

        public SavedGameClient SavedGame { get; } = new SavedGameClient();

        /// <summary>
        /// Empty: nothing is shown, where the plug-in opens the leaderboard screen.
        /// </summary>
        public void ShowLeaderboardUI(string leaderboardId)
        {
        }
    }
}

namespace GooglePlayGames.BasicApi
{
    public enum DataSource { ReadCacheOrNetwork, ReadNetworkOnly }
}

namespace GooglePlayGames.BasicApi.SavedGame
{
    public enum SavedGameRequestStatus { Success, InternalError }

    public interface ISavedGameMetadata
    {
        string Filename { get; }
    }

    public interface IConflictResolver
    {
        void ChooseMetadata(ISavedGameMetadata chosenMetadata);
    }

    public delegate void ConflictCallback(IConflictResolver resolver, ISavedGameMetadata original, byte[] originalData, ISavedGameMetadata unmerged, byte[] unmergedData);

    public interface ISavedGameClient
    {
        void OpenWithManualConflictResolution(string filename, DataSource source, bool prefetchDataOnConflict, ConflictCallback conflictCallback, Action<SavedGameRequestStatus, ISavedGameMetadata> completedCallback);

        void CommitUpdate(ISavedGameMetadata metadata, SavedGameMetadataUpdate updateForMetadata, byte[] updatedBinaryData, Action<SavedGameRequestStatus, ISavedGameMetadata> callback);
    }

    public struct SavedGameMetadataUpdate
    {
        public string description;

        public class Builder
        {
            private string description;

            public Builder WithUpdatedDescription(string newDescription)
            {
                description = newDescription;
                return this;
            }

            public SavedGameMetadataUpdate Build()
            {
                return new SavedGameMetadataUpdate { description = description };
            }
        }
    }

    public class SavedGameClient : ISavedGameClient
    {
        /// <summary>The committed bytes per file name.</summary>
        public readonly Dictionary<string, byte[]> Files = new Dictionary<string, byte[]>();

        /// <summary>Second copies waiting per file name, as another device leaves them.</summary>
        public readonly Dictionary<string, byte[]> Waiting = new Dictionary<string, byte[]>();

        /// <summary>
        /// Ignores source and prefetchDataOnConflict and runs both callbacks before it returns,
        /// with Success every time, whereas the plug-in answers later and can report failures.
        /// </summary>
        public void OpenWithManualConflictResolution(string filename, DataSource source, bool prefetchDataOnConflict, ConflictCallback conflictCallback, Action<SavedGameRequestStatus, ISavedGameMetadata> completedCallback)
        {
            var original = new Metadata(filename, Files.TryGetValue(filename, out var stored) ? stored : new byte[0]);
            if (Waiting.TryGetValue(filename, out var other))
            {
                Waiting.Remove(filename);
                var unmerged = new Metadata(filename, other);
                conflictCallback(new Resolver(this), original, original.Data, unmerged, unmerged.Data);
            }
            completedCallback(SavedGameRequestStatus.Success, new Metadata(filename, Files.TryGetValue(filename, out stored) ? stored : new byte[0]));
        }

        /// <summary>
        /// Ignores the description in updateForMetadata and stores the bytes at once, reporting
        /// Success; the plug-in sends them to the server and may fail.
        /// </summary>
        public void CommitUpdate(ISavedGameMetadata metadata, SavedGameMetadataUpdate updateForMetadata, byte[] updatedBinaryData, Action<SavedGameRequestStatus, ISavedGameMetadata> callback)
        {
            Files[metadata.Filename] = updatedBinaryData;
            callback(SavedGameRequestStatus.Success, new Metadata(metadata.Filename, updatedBinaryData));
        }

        private class Metadata : ISavedGameMetadata
        {
            public Metadata(string filename, byte[] data)
            {
                Filename = filename;
                Data = data;
            }

            public string Filename { get; }

            public byte[] Data { get; }
        }

        private class Resolver : IConflictResolver
        {
            private readonly SavedGameClient client;

            public Resolver(SavedGameClient client) { this.client = client; }

            public void ChooseMetadata(ISavedGameMetadata chosenMetadata)
            {
                var chosen = (Metadata)chosenMetadata;
                client.Files[chosen.Filename] = chosen.Data;
            }
        }
    }
}
