/*
 * Stores SaveGame objects in Play Games saved games under one fixed slot name. Save opens the slot
 * with manual conflict resolution and, if that succeeds, commits the save serialized with
 * BinaryFormatter along with a timestamped description. Load does nothing, so in this class cloud
 * data reaches the game only through conflict resolution, which merges the conflicting copies into
 * the local save through GameManager. A single instance survives scene loads, and later copies
 * destroy themselves.
 */
using System;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using GooglePlayGames;
using GooglePlayGames.BasicApi;
using GooglePlayGames.BasicApi.SavedGame;
using UnityEngine;

public class PlayGamesSaveGame : MonoBehaviour
{
    private const string savegameName = "ducksave-gpgs";

    public static PlayGamesSaveGame Instance { get; private set; }

    void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
            DontDestroyOnLoad(this.gameObject);
        }
        else if (Instance != this)
        {
            Destroy(this.gameObject);
        }
    }

    public void Save(SaveGame save)
    {
        // Opening is asynchronous, so the commit runs later from the callback, and the commit
        // result is discarded by the empty lambda.
        Open((status, metadata) =>
        {
            if (status == SavedGameRequestStatus.Success)
            {
                Commit(save, metadata, (commitStatus, committed) => { });
            }
        });
    }

    public void Load()
    {
        // Loading from Google's cloud saves casuses network congestion. Do not load...
    }

    private void Open(Action<SavedGameRequestStatus, ISavedGameMetadata> callback)
    {
        try
        {
            ISavedGameClient savedGameClient = PlayGamesPlatform.Instance.SavedGame;
            // Reads from cache or network, and the true flag prefetches both versions on conflict,
            // which is why OnSaveConflict receives their bytes.
            savedGameClient.OpenWithManualConflictResolution(savegameName, DataSource.ReadCacheOrNetwork, true, OnSaveConflict, callback);
        }
        catch (Exception e)
        {
            // When opening throws, the error is only logged, the callback never fires, and that
            // save is skipped.
            Debug.Log(e.Message);
        }
    }

    private void OnSaveConflict(IConflictResolver resolver, ISavedGameMetadata original, byte[] originalData, ISavedGameMetadata unmerged, byte[] unmergedData)
    {
        Debug.Log("Resolve conflict");

        SaveGame originalSave = decode(originalData);
        SaveGame unmergedSave = decode(unmergedData);
        SaveGame merged = null;

        // Both versions decoded gives a merge; if only one decoded, that one is used; if neither
        // decoded, nothing reaches the local save.
        if (originalSave != null && unmergedSave != null)
        {
            merged = GameManager.Instance.MergeSaveGames(originalSave, unmergedSave);
        }
        else
        {
            merged = (originalSave == null) ? unmergedSave : originalSave;
        }

        if (merged != null)
        {
            GameManager.Instance.MergeWithLocalAndSave(merged);
        }

        // The resolver always keeps the original cloud version, while the merged data lives on
        // only in the local save written above.
        resolver.ChooseMetadata(original);        
    }

    private void Commit(SaveGame localSave, ISavedGameMetadata gameMetadata, Action<SavedGameRequestStatus, ISavedGameMetadata> callback)
    {
        // Writing new save
        ISavedGameClient savedGameClient = PlayGamesPlatform.Instance.SavedGame;

        SavedGameMetadataUpdate.Builder builder = new SavedGameMetadataUpdate.Builder();
        // The description uses local time from DateTime.Now.
        builder = builder.WithUpdatedDescription("Saved game at " + DateTime.Now);
        SavedGameMetadataUpdate updatedMetadata = builder.Build();

        byte[] saveGameData = encode(localSave);
        // encode returns null when serialization fails, and in that case nothing is committed and
        // the callback never runs.
        if (saveGameData != null)
        {
            savedGameClient.CommitUpdate(gameMetadata, updatedMetadata, saveGameData, callback);
        }
    }

    private byte[] encode(SaveGame save)
    {
        byte[] ret = null;

        try
        {
            // BinaryFormatter needs SaveGame and all its fields to be serializable.
            BinaryFormatter bf = new BinaryFormatter();
            using (MemoryStream msr = new MemoryStream())
            {
                bf.Serialize(msr, save);
                ret = msr.ToArray();
            }
        }
        catch (Exception e)
        {
            Debug.Log(e.Message);
        }

        return ret;
    }

    private SaveGame decode(byte[] save)
    {
        SaveGame ret = null;

        // An empty byte array, or data that fails to deserialize, decodes to null, and
        // OnSaveConflict then treats that side as missing.
        if (save.Length > 0)
        {
            //Load the player object
            BinaryFormatter bf = new BinaryFormatter();
            try
            {
                using (MemoryStream msr = new MemoryStream(save))
                {
                    ret = (SaveGame)bf.Deserialize(msr);
                }
            }
            catch (Exception e)
            {
                Debug.Log(e.Message);
            }
        }

        return ret;
    }
}
